// Stand-in for the host's ST-context message library: the source code of a unit changed in its editor.
using CommandProcessor;

namespace STContext.Messages.Events;

public sealed class SourceCodeChangedEvent : Event
{
    public SourceCodeChangedEvent(Guid sourceFileId, string sourceCode)
    {
        SourceFileId = sourceFileId;
        SourceCode = sourceCode;
    }

    public Guid SourceFileId { get; }

    public string SourceCode { get; }
}
