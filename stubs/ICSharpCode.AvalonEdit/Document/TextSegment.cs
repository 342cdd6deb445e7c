// Stand-in for AvalonEdit's TextSegment: a segment whose offsets a TextSegmentCollection moves with its document.
namespace ICSharpCode.AvalonEdit.Document;

/// <summary>
/// Setting StartOffset keeps the length (the segment moves); setting EndOffset changes the length.
/// </summary>
public class TextSegment : ISegment
{
    private int _startOffset;
    private int _length;

    public int StartOffset
    {
        get => _startOffset;
        set
        {
            ArgumentOutOfRangeException.ThrowIfNegative(value);
            _startOffset = value;
        }
    }

    public int Length
    {
        get => _length;
        set
        {
            ArgumentOutOfRangeException.ThrowIfNegative(value);
            _length = value;
        }
    }

    public int EndOffset
    {
        get => _startOffset + _length;
        set
        {
            ArgumentOutOfRangeException.ThrowIfLessThan(value, _startOffset);
            _length = value - _startOffset;
        }
    }

    int ISegment.Offset => StartOffset;

    /// <summary>The collection the segment belongs to; a segment belongs to one collection at most.</summary>
    internal object? Owner { get; set; }

    internal void MoveWith(DocumentChangeEventArgs change)
    {
        var start = change.GetNewOffset(_startOffset);
        var end = change.GetNewOffset(EndOffset);
        _startOffset = start;
        _length = Math.Max(0, end - start);
    }

    public override string ToString() => $"[{GetType().Name} Offset={StartOffset} Length={Length}]";
}
