using System.Collections.Generic;
using StParser;

namespace Jalmenex.STEditor.Messages;

/// <summary>
/// Sent when the simulation errors of one source file change; an empty collection clears them.
/// </summary>
public class SimulationErrorsChangedMessage
{
    public SimulationErrorsChangedMessage(string sourceFileId, IReadOnlyCollection<ProgramError> errors)
    {
        SourceFileId = sourceFileId;
        Errors = errors;
    }

    public string SourceFileId { get; }

    public IReadOnlyCollection<ProgramError> Errors { get; }
}
