// Stand-in for the host's logic-context message library: asks the host whether the user may change a password-protected function block.
using CommandProcessor;

namespace ProgramRelayFbd.Messages.Commands.ST;

public sealed class CheckFunctionBlockPasswordCommand : Command
{
    public CheckFunctionBlockPasswordCommand(Guid functionBlockId)
    {
        FunctionBlockId = functionBlockId;
    }

    public Guid FunctionBlockId { get; }
}
