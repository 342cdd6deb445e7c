// Stand-in for AvalonEdit's ICompletionData: one entry of a completion list.
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion;

public interface ICompletionData
{
    ImageSource? Image { get; }

    /// <summary>The text the list filters and sorts by.</summary>
    string Text { get; }

    /// <summary>What the list shows for the entry.</summary>
    object Content { get; }

    /// <summary>Shown next to the list for the selected entry (a tooltip).</summary>
    object? Description { get; }

    double Priority { get; }

    /// <summary>Inserts the entry; completionSegment is the text typed since completion started.</summary>
    void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
}
