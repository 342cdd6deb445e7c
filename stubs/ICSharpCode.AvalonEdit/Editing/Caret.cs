// Stand-in for AvalonEdit's Caret: the caret of a TextArea, as position and document offset.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Editing;

public sealed class Caret
{
    private readonly TextArea _textArea;
    private TextViewPosition _position = new(1, 1);
    private int _offset;

    internal Caret(TextArea textArea) => _textArea = textArea;

    /// <summary>Raised when the position or the offset changes, also when a document change moves the caret.</summary>
    public event EventHandler? PositionChanged;

    /// <summary>The position as set; Location and Offset give the place it really has in the document.</summary>
    public TextViewPosition Position
    {
        get => _position;
        set
        {
            var document = _textArea.Document;
            var offset = document is null
                ? 0
                : document.GetOffset(Math.Clamp(value.Line, 1, document.LineCount), value.Column);
            Move(value, offset);
        }
    }

    /// <summary>The position clamped to the document.</summary>
    public TextLocation Location
    {
        get => _textArea.Document?.GetLocation(_offset) ?? _position.Location;
        set => Position = new TextViewPosition(value);
    }

    public int Offset
    {
        get => _offset;
        set
        {
            var document = _textArea.Document ?? throw new InvalidOperationException("The text area has no document.");
            Move(new TextViewPosition(document.GetLocation(value)), value);
        }
    }

    internal void OnDocumentChanged(TextDocument document, DocumentChangeEventArgs change)
    {
        var offset = change.GetNewOffset(_offset);
        Move(new TextViewPosition(document.GetLocation(offset)), offset);
    }

    internal void Reset() => Move(new TextViewPosition(1, 1), 0);

    private void Move(TextViewPosition position, int offset)
    {
        if (position == _position && offset == _offset)
            return;
        _position = position;
        _offset = offset;
        PositionChanged?.Invoke(this, EventArgs.Empty);
    }
}
