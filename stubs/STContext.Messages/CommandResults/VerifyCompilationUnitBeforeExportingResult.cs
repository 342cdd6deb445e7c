// Stand-in for the host's ST-context message library: the units that keep a unit from being exported.
using CommandProcessor;

namespace STContext.Messages.CommandResults;

/// <summary>
/// The ids of the checked unit and of the units it uses that have errors (empty when none has); copied when it is
/// made.
/// </summary>
public sealed class VerifyCompilationUnitBeforeExportingResult : CommandResult
{
    public VerifyCompilationUnitBeforeExportingResult(IEnumerable<Guid> errorUnitIds)
    {
        ErrorUnitIds = errorUnitIds.ToArray();
    }

    public IReadOnlyList<Guid> ErrorUnitIds { get; }
}
