// Stand-in for the host's ST-context message library: an opened function editor.
using CommandProcessor;

namespace STContext.Messages.CommandResults;

/// <summary><see cref="View"/> is the hosted editor view (a WPF element) for the host to show.</summary>
public sealed class OpenFunctionResult : CommandResult
{
    public OpenFunctionResult(Guid functionId, object view)
    {
        FunctionId = functionId;
        View = view;
    }

    public Guid FunctionId { get; }

    public object View { get; }
}
