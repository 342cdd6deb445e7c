// Stand-in for AvalonEdit's TextEditor: the editor control, holding a TextArea that edits a TextDocument.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit;

/// <summary>
/// Document, IsReadOnly, SyntaxHighlighting, Options and the scroll bar visibilities are dependency properties, so
/// XAML can bind them. A new editor holds an empty document.
/// </summary>
public class TextEditor : Control
{
    public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register(
        nameof(Document), typeof(TextDocument), typeof(TextEditor),
        new FrameworkPropertyMetadata(null, OnDocumentPropertyChanged));

    public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
        nameof(IsReadOnly), typeof(bool), typeof(TextEditor),
        new FrameworkPropertyMetadata(false, OnIsReadOnlyPropertyChanged));

    /// <summary>
    /// No change callback here, so the value is only stored and nothing is highlighted. AvalonEdit
    /// installs a colorizer in the text view when this changes.
    /// </summary>
    public static readonly DependencyProperty SyntaxHighlightingProperty = DependencyProperty.Register(
        nameof(SyntaxHighlighting), typeof(IHighlightingDefinition), typeof(TextEditor));

    /// <summary>
    /// No change callback or default here, so the options reach no other part. AvalonEdit's editor
    /// starts with a TextEditorOptions and passes each new one on to its TextArea.
    /// </summary>
    public static readonly DependencyProperty OptionsProperty = DependencyProperty.Register(
        nameof(Options), typeof(TextEditorOptions), typeof(TextEditor));

    public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty =
        ScrollViewer.HorizontalScrollBarVisibilityProperty.AddOwner(typeof(TextEditor));

    public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
        ScrollViewer.VerticalScrollBarVisibilityProperty.AddOwner(typeof(TextEditor));

    public TextEditor()
    {
        TextArea = new TextArea();
        AddVisualChild(TextArea);
        Options = new TextEditorOptions();
        Document = new TextDocument();
    }

    /// <summary>Raised when the Document property gets another document.</summary>
    public event EventHandler? DocumentChanged;

    public TextArea TextArea { get; }

    public TextDocument? Document
    {
        get => (TextDocument?)GetValue(DocumentProperty);
        set => SetValue(DocumentProperty, value);
    }

    public bool IsReadOnly
    {
        get => (bool)GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    public IHighlightingDefinition? SyntaxHighlighting
    {
        get => (IHighlightingDefinition?)GetValue(SyntaxHighlightingProperty);
        set => SetValue(SyntaxHighlightingProperty, value);
    }

    public TextEditorOptions Options
    {
        get => (TextEditorOptions)GetValue(OptionsProperty);
        set => SetValue(OptionsProperty, value);
    }

    public ScrollBarVisibility HorizontalScrollBarVisibility
    {
        get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty);
        set => SetValue(HorizontalScrollBarVisibilityProperty, value);
    }

    public ScrollBarVisibility VerticalScrollBarVisibility
    {
        get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
        set => SetValue(VerticalScrollBarVisibilityProperty, value);
    }

    /// <summary>Setting the text replaces the document's text (one undoable change) and puts the caret at 0.</summary>
    public string Text
    {
        get => Document?.Text ?? string.Empty;
        set
        {
            // A null text throws here, unlike AvalonEdit, which takes it as empty. A missing
            // document is created here, whereas AvalonEdit throws InvalidOperationException.
            ArgumentNullException.ThrowIfNull(value);
            if (Document is null)
                Document = new TextDocument(value);
            else
                Document.Text = value;
            TextArea.ClearSelection();
            CaretOffset = 0;
        }
    }

    public int CaretOffset
    {
        get => TextArea.Caret.Offset;
        set => TextArea.Caret.Offset = value;
    }

    /// <summary>The start of the selection, or the caret offset when nothing is selected.</summary>
    public int SelectionStart => TextArea.Selection.IsEmpty ? CaretOffset : TextArea.Selection.Offset;

    /// <summary>Setting it selects that many characters from SelectionStart.</summary>
    public int SelectionLength
    {
        get => TextArea.Selection.Length;
        set
        {
            ArgumentOutOfRangeException.ThrowIfNegative(value);
            var start = SelectionStart;
            ArgumentOutOfRangeException.ThrowIfGreaterThan(start + value, Document?.TextLength ?? 0, nameof(value));
            // The caret stays where it was, unlike AvalonEdit's Select, which also moves the caret
            // to start + value.
            TextArea.Selection = Selection.Create(TextArea, start, start + value);
        }
    }

    public string SelectedText => TextArea.Selection.GetText();

    protected override int VisualChildrenCount => 1;

    public void Copy()
    {
        var text = SelectedText;
        // An empty selection copies nothing here. AvalonEdit by default copies the whole caret
        // line instead, and Cut likewise.
        if (text.Length > 0)
            Clipboard.SetText(text);
    }

    public void Cut()
    {
        if (IsReadOnly || TextArea.Selection.IsEmpty)
            return;
        Copy();
        TextArea.ReplaceSelection(string.Empty);
    }

    /// <summary>Pastes the clipboard text over the selection; DataObject pasting handlers may change or cancel it.</summary>
    public void Paste()
    {
        if (IsReadOnly || Document is null)
            return;
        var data = Clipboard.GetDataObject();
        if (data is null || !data.GetDataPresent(DataFormats.UnicodeText))
            return;

        var args = new DataObjectPastingEventArgs(data, false, DataFormats.UnicodeText);
        TextArea.RaiseEvent(args);
        if (args.CommandCancelled)
            return;
        // The text goes in as it is, whereas AvalonEdit first converts its line breaks to the
        // document's newline.
        if (args.DataObject.GetData(DataFormats.UnicodeText) is string text)
            TextArea.ReplaceSelection(text);
    }

    /// <summary>Removes the selection, or the character after the caret when nothing is selected.</summary>
    public void Delete()
    {
        if (IsReadOnly || Document is null)
            return;
        if (!TextArea.Selection.IsEmpty)
            TextArea.ReplaceSelection(string.Empty);
        else if (CaretOffset < Document.TextLength)
            Document.Remove(CaretOffset, 1);
    }

    public void SelectAll()
    {
        if (Document is null)
            return;
        TextArea.Selection = Selection.Create(TextArea, 0, Document.TextLength);
        CaretOffset = Document.TextLength;
    }

    /// <summary>Does nothing here: this stand-in lays out no text, so there is nothing to scroll.</summary>
    public void ScrollTo(int line, int column)
    {
    }

    /// <summary>Starts a group of document changes that is undone as one step (the document's BeginUpdate).</summary>
    public void BeginChange() => RequireDocument().BeginUpdate();

    public void EndChange() => RequireDocument().EndUpdate();

    protected override Visual GetVisualChild(int index) =>
        index == 0 ? TextArea : throw new ArgumentOutOfRangeException(nameof(index));

    protected override Size MeasureOverride(Size constraint)
    {
        TextArea.Measure(constraint);
        return TextArea.DesiredSize;
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        TextArea.Arrange(new Rect(arrangeBounds));
        return arrangeBounds;
    }

    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        if (e.NewFocus == this)
            TextArea.Focus();
    }

    private TextDocument RequireDocument() =>
        Document ?? throw new InvalidOperationException("The editor has no document.");

    private static void OnDocumentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var editor = (TextEditor)d;
        editor.TextArea.Document = (TextDocument?)e.NewValue;
        editor.DocumentChanged?.Invoke(editor, EventArgs.Empty);
    }

    private static void OnIsReadOnlyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        ((TextEditor)d).TextArea.IsReadOnly = (bool)e.NewValue;
}
