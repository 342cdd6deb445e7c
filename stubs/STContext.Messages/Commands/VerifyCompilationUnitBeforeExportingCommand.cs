// Stand-in for the host's ST-context message library: check a unit and the units it uses for errors before export.
using CommandProcessor;

namespace STContext.Messages.Commands;

public sealed class VerifyCompilationUnitBeforeExportingCommand : Command
{
    public VerifyCompilationUnitBeforeExportingCommand(Guid sourceFileId)
    {
        SourceFileId = sourceFileId;
    }

    public Guid SourceFileId { get; }
}
