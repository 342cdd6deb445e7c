// Stand-in for AvalonEdit's UndoStack: undo and redo of a TextDocument's changes, in groups.
using System.ComponentModel;

namespace ICSharpCode.AvalonEdit.Document;

/// <summary>
/// Records every change of its document. Changes made while a group is open (StartUndoGroup, or the document's
/// BeginUpdate) become one step when the outermost group ends. Raises PropertyChanged for "CanUndo" and "CanRedo"
/// when they change.
/// </summary>
public sealed class UndoStack : INotifyPropertyChanged
{
    private readonly TextDocument _document;
    private readonly List<DocumentChangeEventArgs[]> _undoSteps = new();
    private readonly List<DocumentChangeEventArgs[]> _redoSteps = new();
    private int _groupDepth;
    private int _stepsInGroup;
    private bool _isApplying;

    internal UndoStack(TextDocument document) => _document = document;

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool CanUndo => _undoSteps.Count > 0;

    public bool CanRedo => _redoSteps.Count > 0;

    public void StartUndoGroup()
    {
        if (_groupDepth++ == 0)
            _stepsInGroup = 0;
    }

    public void EndUndoGroup()
    {
        if (_groupDepth == 0)
            throw new InvalidOperationException("There is no open undo group.");
        if (--_groupDepth == 0)
            CloseGroup();
    }

    /// <summary>
    /// Reverts the last step. Inside an open group it reverts what the group recorded so far; the group's later
    /// changes form a step of their own. Does nothing when there is nothing to undo.
    /// </summary>
    public void Undo() => Move(_undoSteps, _redoSteps, undo: true);

    public void Redo() => Move(_redoSteps, _undoSteps, undo: false);

    public void ClearRedoStack()
    {
        var (couldUndo, couldRedo) = (CanUndo, CanRedo);
        _redoSteps.Clear();
        Notify(couldUndo, couldRedo);
    }

    internal void Push(DocumentChangeEventArgs change)
    {
        if (_isApplying)
            return;

        var (couldUndo, couldRedo) = (CanUndo, CanRedo);
        _undoSteps.Add(new[] { change });
        if (_groupDepth > 0)
            _stepsInGroup++;
        _redoSteps.Clear();
        Notify(couldUndo, couldRedo);
    }

    /// <summary>Merges the steps recorded in the open group into one.</summary>
    private void CloseGroup()
    {
        if (_stepsInGroup > 1)
        {
            var first = _undoSteps.Count - _stepsInGroup;
            var merged = _undoSteps.Skip(first).SelectMany(step => step).ToArray();
            _undoSteps.RemoveRange(first, _stepsInGroup);
            _undoSteps.Add(merged);
        }

        _stepsInGroup = 0;
    }

    /// <summary>Applies the last step of <paramref name="from"/> backwards or forwards and moves it to
    /// <paramref name="to"/>.</summary>
    private void Move(List<DocumentChangeEventArgs[]> from, List<DocumentChangeEventArgs[]> to, bool undo)
    {
        CloseGroup();
        if (from.Count == 0)
            return;

        var (couldUndo, couldRedo) = (CanUndo, CanRedo);
        var step = from[^1];
        from.RemoveAt(from.Count - 1);
        _isApplying = true;
        try
        {
            if (undo)
            {
                for (var i = step.Length - 1; i >= 0; i--)
                    _document.Replace(step[i].Offset, step[i].InsertionLength, step[i].RemovedText.Text, step[i].MappingType);
            }
            else
            {
                foreach (var change in step)
                    _document.Replace(change.Offset, change.RemovalLength, change.InsertedText.Text, change.MappingType);
            }
        }
        finally
        {
            _isApplying = false;
        }

        to.Add(step);
        Notify(couldUndo, couldRedo);
    }

    private void Notify(bool couldUndo, bool couldRedo)
    {
        if (couldUndo != CanUndo)
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanUndo)));
        if (couldRedo != CanRedo)
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanRedo)));
    }
}
