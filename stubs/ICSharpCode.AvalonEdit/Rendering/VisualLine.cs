// Stand-in for AvalonEdit's VisualLine: a line as laid out in a TextView, covering one or more document lines.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering;

public sealed class VisualLine
{
    internal VisualLine(DocumentLine firstDocumentLine, DocumentLine lastDocumentLine)
    {
        FirstDocumentLine = firstDocumentLine;
        LastDocumentLine = lastDocumentLine;
    }

    public DocumentLine FirstDocumentLine { get; }

    public DocumentLine LastDocumentLine { get; }
}
