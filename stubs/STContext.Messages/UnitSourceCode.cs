// Stand-in for the host's ST-context message library: a user unit's source file id with its document.
namespace STContext.Messages;

public sealed class UnitSourceCode
{
    public UnitSourceCode(Guid sourceFileId, UserSourceDocument document)
    {
        SourceFileId = sourceFileId;
        Document = document;
    }

    public Guid SourceFileId { get; }

    public UserSourceDocument Document { get; }
}
