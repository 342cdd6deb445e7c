// Stand-in for the host's ST-context message library: select one usage of a function in its editor.
using CommandProcessor;

namespace STContext.Messages.Commands;

public sealed class ShowFunctionUsageCommand : Command
{
    public ShowFunctionUsageCommand(CompilationUnitUsage usage)
    {
        Usage = usage;
    }

    public CompilationUnitUsage Usage { get; }
}
