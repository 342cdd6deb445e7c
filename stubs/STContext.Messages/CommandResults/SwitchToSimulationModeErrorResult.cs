// Stand-in for the host's ST-context message library: the failure of switching a unit to simulation mode.
using CommandProcessor;

namespace STContext.Messages.CommandResults;

/// <summary>
/// Simulation mode could not start because of the unit <see cref="SourceFileId"/>; it is an
/// <see cref="ErrorResult"/>, so a host that only checks for errors sees it as one.
/// </summary>
public sealed class SwitchToSimulationModeErrorResult : ErrorResult
{
    public SwitchToSimulationModeErrorResult(Guid sourceFileId, Exception exception) : base(exception)
    {
        SourceFileId = sourceFileId;
    }

    public Guid SourceFileId { get; }
}
