// Stand-in for the host's ST-context message library: switch the editors back from simulation mode.
using CommandProcessor;

namespace STContext.Messages.Commands;

public sealed class SwitchToEditorModeCommand : Command
{
}
