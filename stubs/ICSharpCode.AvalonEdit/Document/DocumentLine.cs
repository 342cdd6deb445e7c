// Stand-in for AvalonEdit's DocumentLine: one line of a TextDocument, without its line break.
namespace ICSharpCode.AvalonEdit.Document;

/// <summary>
/// A line as the document was when the line was read; a later change of the document gives new line objects.
/// </summary>
public sealed class DocumentLine : ISegment
{
    private readonly DocumentLine[] _lines;
    private readonly int _index;

    internal DocumentLine(DocumentLine[] lines, int index, int offset, int length)
    {
        _lines = lines;
        _index = index;
        Offset = offset;
        Length = length;
    }

    public int Offset { get; }

    /// <summary>The length without the line break.</summary>
    public int Length { get; }

    public int EndOffset => Offset + Length;

    /// <summary>1-based.</summary>
    public int LineNumber => _index + 1;

    public DocumentLine? PreviousLine => _index > 0 ? _lines[_index - 1] : null;

    public override string ToString() => $"[DocumentLine Number={LineNumber} Offset={Offset} Length={Length}]";
}
