// Stand-in for the host's ST-context message library: select one usage of a function block in its editor.
using CommandProcessor;

namespace STContext.Messages.Commands;

public sealed class ShowFunctionBlockUsageCommand : Command
{
    public ShowFunctionBlockUsageCommand(CompilationUnitUsage usage)
    {
        Usage = usage;
    }

    public CompilationUnitUsage Usage { get; }
}
