// Stand-in for the host's ST-context message library: remove a function block.
using CommandProcessor;

namespace STContext.Messages.Commands;

public sealed class RemoveFunctionBlockCommand : Command
{
    public RemoveFunctionBlockCommand(Guid functionBlockId)
    {
        FunctionBlockId = functionBlockId;
    }

    public Guid FunctionBlockId { get; }
}
