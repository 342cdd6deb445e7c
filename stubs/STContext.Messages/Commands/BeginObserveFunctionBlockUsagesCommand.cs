// Stand-in for the host's ST-context message library: list the usages of a function block.
using CommandProcessor;

namespace STContext.Messages.Commands;

/// <summary>Lists the usages of the function block; an unknown id is an error.</summary>
public sealed class BeginObserveFunctionBlockUsagesCommand : Command
{
    public BeginObserveFunctionBlockUsagesCommand(Guid functionBlockId)
    {
        FunctionBlockId = functionBlockId;
    }

    public Guid FunctionBlockId { get; }
}
