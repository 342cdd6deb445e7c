// Stand-in for the host's logic-context message library: asks the host to show a function block's editor in simulation mode.
using CommandProcessor;

namespace ProgramRelayFbd.Messages.Commands.ST;

public sealed class SwitchFbToSimulationModeCommand : Command
{
    public SwitchFbToSimulationModeCommand(Guid functionBlockId)
    {
        FunctionBlockId = functionBlockId;
    }

    public Guid FunctionBlockId { get; }
}
