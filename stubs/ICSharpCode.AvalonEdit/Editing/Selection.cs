// Stand-in for AvalonEdit's Selection: the selected range of a TextArea.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Editing;

/// <summary>A selection never changes; the text area gets a new one instead.</summary>
public abstract class Selection
{
    private protected Selection(TextArea textArea) => TextArea = textArea;

    private protected TextArea TextArea { get; }

    /// <summary>The offset where the selection was started (may lie after EndOffset).</summary>
    internal abstract int StartOffset { get; }

    internal abstract int EndOffset { get; }

    internal int Offset => Math.Min(StartOffset, EndOffset);

    internal int Length => Math.Abs(EndOffset - StartOffset);

    internal bool IsEmpty => Length == 0;

    /// <summary>
    /// An empty selection gives a new selection from start to end; any other keeps its start and moves its end.
    /// </summary>
    public Selection StartSelectionOrSetEndpoint(TextViewPosition startPosition, TextViewPosition endPosition)
    {
        var document = TextArea.Document ?? throw new InvalidOperationException("The text area has no document.");
        var start = IsEmpty ? OffsetOf(document, startPosition) : StartOffset;
        return Create(TextArea, start, OffsetOf(document, endPosition));
    }

    internal static Selection Create(TextArea textArea, int startOffset, int endOffset) =>
        new SimpleSelection(textArea, startOffset, endOffset);

    internal Selection MoveWith(DocumentChangeEventArgs change) =>
        Create(TextArea, change.GetNewOffset(StartOffset), change.GetNewOffset(EndOffset));

    internal string GetText() => IsEmpty ? string.Empty : TextArea.Document?.GetText(Offset, Length) ?? string.Empty;

    private static int OffsetOf(TextDocument document, TextViewPosition position) =>
        document.GetOffset(Math.Clamp(position.Line, 1, document.LineCount), position.Column);

    private sealed class SimpleSelection(TextArea textArea, int startOffset, int endOffset) : Selection(textArea)
    {
        internal override int StartOffset { get; } = startOffset;

        internal override int EndOffset { get; } = endOffset;
    }
}
