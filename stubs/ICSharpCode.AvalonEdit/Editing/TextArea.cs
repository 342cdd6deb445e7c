// Stand-in for AvalonEdit's TextArea: the editing surface of a TextEditor (document, caret, selection, input).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Indentation;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing;

/// <summary>
/// Typed text replaces the selection and raises TextEntered; Enter inserts a line break and indents the new line.
/// The caret and the selection follow changes of the document.
/// </summary>
public class TextArea : Control
{
    private readonly TextAreaDefaultInputHandler _defaultInputHandler;
    private TextDocument? _document;
    private Selection _selection;
    private ITextAreaInputHandler _activeInputHandler;

    public TextArea()
    {
        TextView = new TextView();
        AddVisualChild(TextView);
        Caret = new Caret(this);
        _selection = Selection.Create(this, 0, 0);
        _defaultInputHandler = new TextAreaDefaultInputHandler(this);
        _activeInputHandler = _defaultInputHandler;
        _activeInputHandler.Attach();
    }

    public event TextCompositionEventHandler? TextEntered;

    public TextDocument? Document
    {
        get => _document;
        set
        {
            if (_document == value)
                return;
            if (_document is not null)
                _document.Changed -= OnDocumentChanged;
            _document = value;
            if (_document is not null)
                _document.Changed += OnDocumentChanged;
            ClearSelection();
            Caret.Reset();
            TextView.Redraw();
        }
    }

    public TextView TextView { get; }

    public Caret Caret { get; }

    public Selection Selection
    {
        get => _selection;
        set => _selection = value ?? throw new ArgumentNullException(nameof(value));
    }

    /// <summary>Indents the new line after Enter; a DefaultIndentationStrategy unless set.</summary>
    public IIndentationStrategy? IndentationStrategy { get; set; } = new DefaultIndentationStrategy();

    /// <summary>The input handler in use; setting it detaches the previous one and attaches the new one.</summary>
    public ITextAreaInputHandler ActiveInputHandler
    {
        get => _activeInputHandler;
        set
        {
            ArgumentNullException.ThrowIfNull(value);
            if (value.TextArea != this)
                throw new ArgumentException("The input handler belongs to another text area.", nameof(value));
            _activeInputHandler.Detach();
            _activeInputHandler = value;
            _activeInputHandler.Attach();
        }
    }

    /// <summary>
    /// AvalonEdit's TextArea has no such flag: its editor makes it read-only through a
    /// ReadOnlySectionProvider. Here this bool alone stops typing and Enter.
    /// </summary>
    internal bool IsReadOnly { get; set; }

    protected override int VisualChildrenCount => 1;

    public void ClearSelection() => Selection = Selection.Create(this, 0, 0);

    /// <summary>Replaces the selection (or inserts at the caret) and puts the caret after the text.</summary>
    internal void ReplaceSelection(string text)
    {
        var document = _document ?? throw new InvalidOperationException("The text area has no document.");
        var offset = Selection.IsEmpty ? Caret.Offset : Selection.Offset;
        document.Replace(offset, Selection.Length, text);
        ClearSelection();
        Caret.Offset = offset + text.Length;
    }

    protected override Visual GetVisualChild(int index) =>
        index == 0 ? TextView : throw new ArgumentOutOfRangeException(nameof(index));

    protected override Size MeasureOverride(Size constraint)
    {
        TextView.Measure(constraint);
        return TextView.DesiredSize;
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        TextView.Arrange(new Rect(arrangeBounds));
        return arrangeBounds;
    }

    protected override void OnTextInput(TextCompositionEventArgs e)
    {
        base.OnTextInput(e);
        // Unlike AvalonEdit, no TextEntering event is raised before the text goes in, so a handler
        // cannot stop it; only TextEntered follows.
        if (e.Handled || IsReadOnly || _document is null || string.IsNullOrEmpty(e.Text))
            return;

        ReplaceSelection(e.Text);
        e.Handled = true;
        TextEntered?.Invoke(this, e);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Handled || e.Key != Key.Enter || IsReadOnly || _document is null)
            return;

        _document.BeginUpdate();
        try
        {
            // Always inserts Environment.NewLine, whereas AvalonEdit inserts the newline the
            // document already uses.
            ReplaceSelection(Environment.NewLine);
            IndentationStrategy?.IndentLine(_document, _document.GetLineByOffset(Caret.Offset));
        }
        finally
        {
            _document.EndUpdate();
        }

        e.Handled = true;
    }

    private void OnDocumentChanged(object? sender, DocumentChangeEventArgs e)
    {
        Selection = Selection.MoveWith(e);
        Caret.OnDocumentChanged(_document!, e);
    }
}
