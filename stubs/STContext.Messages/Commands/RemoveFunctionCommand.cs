// Stand-in for the host's ST-context message library: remove a function.
using CommandProcessor;

namespace STContext.Messages.Commands;

public sealed class RemoveFunctionCommand : Command
{
    public RemoveFunctionCommand(Guid functionId)
    {
        FunctionId = functionId;
    }

    public Guid FunctionId { get; }
}
