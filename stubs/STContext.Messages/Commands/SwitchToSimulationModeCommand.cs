// Stand-in for the host's ST-context message library: switch the editors to simulation mode.
using CommandProcessor;

namespace STContext.Messages.Commands;

public sealed class SwitchToSimulationModeCommand : Command
{
}
