// Stand-in for the host's ST-context message library: reset the simulation of a unit.
using CommandProcessor;

namespace STContext.Messages.Commands;

public sealed class ResetSimulationCommand : Command
{
    public ResetSimulationCommand(Guid sourceFileId)
    {
        SourceFileId = sourceFileId;
    }

    public Guid SourceFileId { get; }
}
