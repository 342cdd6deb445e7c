// Stand-in for the host's ST-context message library: list the usages of a function block.
using CommandProcessor;

namespace STContext.Messages.Commands;

/// <summary>Lists the usages of the function block; an unknown id gives an empty list.</summary>
public sealed class GetFunctionBlockUsagesCommand : Command
{
    public GetFunctionBlockUsagesCommand(Guid functionBlockId)
    {
        FunctionBlockId = functionBlockId;
    }

    public Guid FunctionBlockId { get; }
}
