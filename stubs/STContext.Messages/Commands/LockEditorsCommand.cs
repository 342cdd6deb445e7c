// Stand-in for the host's ST-context message library: make every editor read-only.
using CommandProcessor;

namespace STContext.Messages.Commands;

public sealed class LockEditorsCommand : Command
{
}
