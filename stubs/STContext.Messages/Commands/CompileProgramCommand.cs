// Stand-in for the host's ST-context message library: compile the whole program.
using CommandProcessor;

namespace STContext.Messages.Commands;

public sealed class CompileProgramCommand : Command
{
}
