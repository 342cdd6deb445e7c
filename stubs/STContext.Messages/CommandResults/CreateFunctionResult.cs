// Stand-in for the host's ST-context message library: a newly created function with its editor.
using CommandProcessor;

namespace STContext.Messages.CommandResults;

/// <summary><see cref="View"/> is the hosted editor view (a WPF element) for the host to show.</summary>
public sealed class CreateFunctionResult : CommandResult
{
    public CreateFunctionResult(Guid id, object view, string sourceCode, string name)
    {
        Id = id;
        View = view;
        SourceCode = sourceCode;
        Name = name;
    }

    public Guid Id { get; }

    public object View { get; }

    public string SourceCode { get; }

    public string Name { get; }
}
