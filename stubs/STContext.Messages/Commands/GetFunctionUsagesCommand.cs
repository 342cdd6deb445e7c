// Stand-in for the host's ST-context message library: list the usages of a function.
using CommandProcessor;

namespace STContext.Messages.Commands;

/// <summary>Lists the usages of the function; an unknown id gives an empty list.</summary>
public sealed class GetFunctionUsagesCommand : Command
{
    public GetFunctionUsagesCommand(Guid functionId)
    {
        FunctionId = functionId;
    }

    public Guid FunctionId { get; }
}
