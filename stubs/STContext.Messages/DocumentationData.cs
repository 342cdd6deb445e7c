// Stand-in for the host's ST-context message library: the documentation of a function or function block.
namespace STContext.Messages;

/// <summary>What a unit's documentation says about it; <see cref="OutputDescription"/> describes the return value.</summary>
public sealed class DocumentationData
{
    public DocumentationData(string author, string description, string groupName, string outputDescription,
        string password)
    {
        Author = author;
        Description = description;
        GroupName = groupName;
        OutputDescription = outputDescription;
        Password = password;
    }

    public string Author { get; }

    public string Description { get; }

    public string GroupName { get; }

    public string OutputDescription { get; }

    public string Password { get; }
}
