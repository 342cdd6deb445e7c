// Stand-in for AvalonEdit's AnchorSegment: a segment of a document that moves with the document's changes.
namespace ICSharpCode.AvalonEdit.Document;

public sealed class AnchorSegment : ISegment, IDocumentChangeTracker
{
    private int _offset;
    private int _endOffset;

    /// <summary>The document keeps only a weak reference to the segment.</summary>
    public AnchorSegment(TextDocument document, int offset, int length)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentOutOfRangeException.ThrowIfNegative(offset);
        ArgumentOutOfRangeException.ThrowIfNegative(length);
        if (offset + length > document.TextLength)
            throw new ArgumentOutOfRangeException(nameof(length), length, "The segment reaches past the end of the document.");
        _offset = offset;
        _endOffset = offset + length;
        document.AddChangeTracker(this);
    }

    public int Offset => _offset;

    public int Length => _endOffset - _offset;

    public int EndOffset => _endOffset;

    void IDocumentChangeTracker.OnDocumentChanged(DocumentChangeEventArgs change)
    {
        _offset = change.GetNewOffset(_offset);
        _endOffset = change.GetNewOffset(_endOffset);
    }

    public override string ToString() => $"[AnchorSegment Offset={Offset} Length={Length}]";
}
