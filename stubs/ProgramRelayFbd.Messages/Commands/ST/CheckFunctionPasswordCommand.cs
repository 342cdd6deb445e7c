// Stand-in for the host's logic-context message library: asks the host whether the user may change a password-protected function.
using CommandProcessor;

namespace ProgramRelayFbd.Messages.Commands.ST;

public sealed class CheckFunctionPasswordCommand : Command
{
    public CheckFunctionPasswordCommand(Guid functionId)
    {
        FunctionId = functionId;
    }

    public Guid FunctionId { get; }
}
