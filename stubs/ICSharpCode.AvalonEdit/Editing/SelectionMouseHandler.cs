// Stand-in for AvalonEdit's internal SelectionMouseHandler: the text area's mouse handling.
using System.Windows.Input;

namespace ICSharpCode.AvalonEdit.Editing;

internal sealed class SelectionMouseHandler(TextArea textArea) : ITextAreaInputHandler
{
    public TextArea TextArea { get; } = textArea;

    public void Attach() => TextArea.MouseLeftButtonDown += OnMouseLeftButtonDown;

    public void Detach() => TextArea.MouseLeftButtonDown -= OnMouseLeftButtonDown;

    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        TextArea.Focus();
        SetCaretOffsetToMousePosition(e);
    }

    /// <summary>
    /// Called by reflection from the editor's context menu behaviour. This stand-in lays out no text, so no document
    /// offset lies under the mouse and the caret stays where it is.
    /// </summary>
    private void SetCaretOffsetToMousePosition(MouseEventArgs e)
    {
    }
}
