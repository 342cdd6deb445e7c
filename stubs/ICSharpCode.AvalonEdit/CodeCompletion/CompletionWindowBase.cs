// Stand-in for AvalonEdit's CompletionWindowBase: a window that offers completion for a TextArea.
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion;

/// <summary>
/// The window does not take the focus: key presses in the text area reach it through its key events. It closes on
/// Escape, when the text area loses the focus (if CloseOnFocusLost), or when a removal crosses StartOffset. Changes
/// before StartOffset shift both offsets; text typed between them moves EndOffset. This stand-in lays out no text, so
/// the window opens where WPF places it, not at the caret.
/// </summary>
public class CompletionWindowBase : Window
{
    private readonly TextDocument? _document;

    public CompletionWindowBase(TextArea textArea)
    {
        TextArea = textArea ?? throw new ArgumentNullException(nameof(textArea));
        _document = textArea.Document;
        Owner = GetWindow(textArea);
        ShowActivated = false;
        ShowInTaskbar = false;
        ResizeMode = ResizeMode.NoResize;
        StartOffset = EndOffset = textArea.Caret.Offset;
        AttachEvents();
    }

    public TextArea TextArea { get; }

    /// <summary>Where the text being completed starts.</summary>
    public int StartOffset { get; set; }

    /// <summary>Where the text being completed ends; equals StartOffset until something is typed.</summary>
    public int EndOffset { get; set; }

    protected virtual bool CloseOnFocusLost => true;

    /// <summary>Raises the preview event and, unless it was handled, the event; returns whether either was handled.</summary>
    protected static bool RaiseEventPair(UIElement target, RoutedEvent previewEvent, RoutedEvent @event,
        RoutedEventArgs args)
    {
        ArgumentNullException.ThrowIfNull(target);
        ArgumentNullException.ThrowIfNull(args);
        args.RoutedEvent = previewEvent;
        target.RaiseEvent(args);
        if (args.Handled)
            return true;
        args.RoutedEvent = @event;
        target.RaiseEvent(args);
        return args.Handled;
    }

    /// <summary>Removes the handlers the window put on the text area and its document; called when it closes.</summary>
    protected virtual void DetachEvents()
    {
        if (_document is not null)
            _document.Changed -= OnDocumentChanged;
        TextArea.PreviewKeyDown -= OnTextAreaPreviewKeyDown;
        TextArea.LostKeyboardFocus -= OnTextAreaLostKeyboardFocus;
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        DetachEvents();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Handled || e.Key != Key.Escape)
            return;
        e.Handled = true;
        Close();
    }

    private void AttachEvents()
    {
        if (_document is not null)
            _document.Changed += OnDocumentChanged;
        TextArea.PreviewKeyDown += OnTextAreaPreviewKeyDown;
        TextArea.LostKeyboardFocus += OnTextAreaLostKeyboardFocus;
    }

    private void OnDocumentChanged(object? sender, DocumentChangeEventArgs e)
    {
        if (e.Offset < StartOffset)
        {
            if (e.Offset + e.RemovalLength > StartOffset)
            {
                Close();
                return;
            }

            var delta = e.InsertionLength - e.RemovalLength;
            StartOffset += delta;
            EndOffset += delta;
        }
        else if (e.Offset <= EndOffset)
        {
            EndOffset = Math.Max(EndOffset - e.RemovalLength, e.Offset) + e.InsertionLength;
        }
    }

    private void OnTextAreaPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.InputSource is null)
            return;
        e.Handled = RaiseEventPair(this, PreviewKeyDownEvent, KeyDownEvent,
            new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.Key));
    }

    private void OnTextAreaLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        if (!CloseOnFocusLost)
            return;
        Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            if (!IsKeyboardFocusWithin && !TextArea.IsKeyboardFocusWithin)
                Close();
        });
    }
}
