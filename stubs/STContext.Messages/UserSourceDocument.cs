// Stand-in for the host's ST-context message library: the source code and name of a unit.
namespace STContext.Messages;

public sealed class UserSourceDocument
{
    public UserSourceDocument(string sourceCode, string name)
    {
        SourceCode = sourceCode;
        Name = name;
    }

    public string SourceCode { get; }

    public string Name { get; }
}
