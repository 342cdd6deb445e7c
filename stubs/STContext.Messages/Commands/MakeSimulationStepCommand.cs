// Stand-in for the host's ST-context message library: run one simulation step of a unit.
using CommandProcessor;

namespace STContext.Messages.Commands;

/// <summary>
/// Runs one simulation step of the unit whose source file id (GUID text) is <see cref="SourceFileId"/>;
/// <see cref="CurrentTime"/> is in milliseconds.
/// </summary>
public sealed class MakeSimulationStepCommand : Command
{
    public MakeSimulationStepCommand(string sourceFileId, uint currentTime, DateTime currentDateTime)
    {
        SourceFileId = sourceFileId;
        CurrentTime = currentTime;
        CurrentDateTime = currentDateTime;
    }

    public string SourceFileId { get; }

    public uint CurrentTime { get; }

    public DateTime CurrentDateTime { get; }
}
