// Stand-in for the host's ST-context message library: an opened function block editor.
using CommandProcessor;

namespace STContext.Messages.CommandResults;

/// <summary><see cref="View"/> is the hosted editor view (a WPF element) for the host to show.</summary>
public sealed class OpenFunctionBlockResult : CommandResult
{
    public OpenFunctionBlockResult(Guid functionBlockId, object view)
    {
        FunctionBlockId = functionBlockId;
        View = view;
    }

    public Guid FunctionBlockId { get; }

    public object View { get; }
}
