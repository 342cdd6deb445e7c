// Stand-in for the host's ST-context message library: list the usages of a function.
using CommandProcessor;

namespace STContext.Messages.Commands;

/// <summary>Lists the usages of the function; an unknown id is an error.</summary>
public sealed class BeginObserveFunctionUsagesCommand : Command
{
    public BeginObserveFunctionUsagesCommand(Guid functionId)
    {
        FunctionId = functionId;
    }

    public Guid FunctionId { get; }
}
