// Stand-in for the host's logic-context message library: asks the host to show a function's editor in simulation mode.
using CommandProcessor;

namespace ProgramRelayFbd.Messages.Commands.ST;

public sealed class SwitchFunctionToSimulationModeCommand : Command
{
    public SwitchFunctionToSimulationModeCommand(Guid functionId)
    {
        FunctionId = functionId;
    }

    public Guid FunctionId { get; }
}
