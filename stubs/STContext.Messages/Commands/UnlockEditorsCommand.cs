// Stand-in for the host's ST-context message library: make the editors editable again.
using CommandProcessor;

namespace STContext.Messages.Commands;

public sealed class UnlockEditorsCommand : Command
{
}
