// Stand-in for AvalonEdit's TextDocument: the text of an editor with lines, changes, change events and undo.
namespace ICSharpCode.AvalonEdit.Document;

/// <summary>
/// Keeps the whole text in one string and rebuilds the lines lazily after each change. Replace is
/// the single path for edits, and it informs the change trackers, then the undo stack, then
/// Changed. Unlike AvalonEdit's TextDocument, which throws when it is used from a thread other than
/// the one that owns it, this stub does no thread check.
/// </summary>
public sealed class TextDocument : ITextSource
{
    private readonly List<WeakReference<IDocumentChangeTracker>> _trackers = new();
    private string _text;
    private DocumentLine[]? _lines;
    private int _updateDepth;
    private bool _isRaisingChanging;

    public TextDocument() : this(string.Empty)
    {
    }

    /// <summary>Creates a document holding the given text.</summary>
    public TextDocument(string initialText)
    {
        ArgumentNullException.ThrowIfNull(initialText);
        _text = initialText;
        UndoStack = new UndoStack(this);
    }

    /// <summary>Raised before a change is applied.</summary>
    public event EventHandler<DocumentChangeEventArgs>? Changing;

    /// <summary>Raised after a change is applied and segments, anchors and the undo stack have followed it.</summary>
    public event EventHandler<DocumentChangeEventArgs>? Changed;

    /// <summary>Setting the text replaces the whole text as one change, which can be undone.</summary>
    public string Text
    {
        get => _text;
        set
        {
            ArgumentNullException.ThrowIfNull(value);
            Replace(0, _text.Length, value);
        }
    }

    public int TextLength => _text.Length;

    public int LineCount => Lines.Length;

    public UndoStack UndoStack { get; }

    private DocumentLine[] Lines => _lines ??= SplitLines(_text);

    public string GetText(int offset, int length)
    {
        CheckRange(offset, length);
        return _text.Substring(offset, length);
    }

    public string GetText(ISegment segment)
    {
        ArgumentNullException.ThrowIfNull(segment);
        return GetText(segment.Offset, segment.Length);
    }

    /// <summary>Gets a line by its 1-based number.</summary>
    public DocumentLine GetLineByNumber(int number)
    {
        if (number < 1 || number > LineCount)
            throw new ArgumentOutOfRangeException(nameof(number), number, $"Value must be between 1 and {LineCount}.");
        return Lines[number - 1];
    }

    public DocumentLine GetLineByOffset(int offset)
    {
        if (offset < 0 || offset > _text.Length)
            throw new ArgumentOutOfRangeException(nameof(offset), offset, $"Value must be between 0 and {_text.Length}.");

        var lines = Lines;
        int low = 0, high = lines.Length - 1;
        while (low < high)
        {
            var middle = (low + high + 1) / 2;
            if (lines[middle].Offset <= offset)
                low = middle;
            else
                high = middle - 1;
        }

        return lines[low];
    }

    /// <summary>The offset of a 1-based line and column; a column outside the line is clamped to it.</summary>
    public int GetOffset(int line, int column)
    {
        var documentLine = GetLineByNumber(line);
        if (column <= 0)
            return documentLine.Offset;
        return column > documentLine.Length ? documentLine.EndOffset : documentLine.Offset + column - 1;
    }

    public TextLocation GetLocation(int offset)
    {
        var line = GetLineByOffset(offset);
        return new TextLocation(line.LineNumber, offset - line.Offset + 1);
    }

    public void Insert(int offset, string text) => Replace(offset, 0, text);

    public void Remove(int offset, int length) => Replace(offset, length, string.Empty);

    public void Replace(ISegment segment, string text)
    {
        ArgumentNullException.ThrowIfNull(segment);
        Replace(segment.Offset, segment.Length, text);
    }

    public void Replace(int offset, int length, string text) =>
        Replace(offset, length, text, OffsetChangeMappingType.Normal);

    public void Replace(int offset, int length, string text, OffsetChangeMappingType offsetChangeMappingType)
    {
        ArgumentNullException.ThrowIfNull(text);
        CheckRange(offset, length);
        if (length == 0 && text.Length == 0)
            return;
        if (_isRaisingChanging)
            throw new InvalidOperationException("The document cannot be changed while its Changing event runs.");

        var change = new DocumentChangeEventArgs(offset, _text.Substring(offset, length), text, offsetChangeMappingType);
        _isRaisingChanging = true;
        try
        {
            Changing?.Invoke(this, change);
        }
        finally
        {
            _isRaisingChanging = false;
        }

        _text = string.Concat(_text.AsSpan(0, offset), text, _text.AsSpan(offset + length));
        _lines = null;

        _trackers.RemoveAll(reference => !reference.TryGetTarget(out _));
        foreach (var reference in _trackers.ToArray())
        {
            if (reference.TryGetTarget(out var tracker))
                tracker.OnDocumentChanged(change);
        }

        UndoStack.Push(change);
        Changed?.Invoke(this, change);
    }

    /// <summary>Starts a group of changes that is undone as one step; groups may nest.</summary>
    public void BeginUpdate()
    {
        // Unlike AvalonEdit, this stub raises no UpdateStarted or UpdateFinished event and does
        // not refuse to begin an update inside a Changing handler; nesting only opens an undo
        // group.
        _updateDepth++;
        UndoStack.StartUndoGroup();
    }

    public void EndUpdate()
    {
        if (_updateDepth == 0)
            throw new InvalidOperationException("EndUpdate was called without BeginUpdate.");
        _updateDepth--;
        UndoStack.EndUndoGroup();
    }

    /// <summary>Lets a segment collection or anchor follow the changes for as long as something else keeps it.</summary>
    internal void AddChangeTracker(IDocumentChangeTracker tracker) =>
        _trackers.Add(new WeakReference<IDocumentChangeTracker>(tracker));

    private void CheckRange(int offset, int length)
    {
        if (offset < 0 || offset > _text.Length)
            throw new ArgumentOutOfRangeException(nameof(offset), offset, $"Value must be between 0 and {_text.Length}.");
        if (length < 0 || offset + length > _text.Length)
            throw new ArgumentOutOfRangeException(nameof(length), length,
                $"Value must be between 0 and {_text.Length - offset}.");
    }

    private static DocumentLine[] SplitLines(string text)
    {
        var bounds = new List<(int Offset, int Length)>();
        var start = 0;
        for (var i = 0; i < text.Length; i++)
        {
            if (text[i] is not ('\r' or '\n'))
                continue;

            bounds.Add((start, i - start));
            if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                i++;
            start = i + 1;
        }

        bounds.Add((start, text.Length - start));

        var lines = new DocumentLine[bounds.Count];
        for (var i = 0; i < lines.Length; i++)
            lines[i] = new DocumentLine(lines, i, bounds[i].Offset, bounds[i].Length);
        return lines;
    }
}

/// <summary>Something whose offsets follow the changes of a document.</summary>
internal interface IDocumentChangeTracker
{
    void OnDocumentChanged(DocumentChangeEventArgs change);
}
