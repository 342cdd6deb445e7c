// Stand-in for the ST language library: a selection to show in an editor, with the caret at one end.
namespace Jalmenex.STLanguage.Application.BoundaryObjects;

/// <summary>A selection from start to end (lines and columns 1-based) and where the caret goes.</summary>
public sealed class NavigationData
{
    private NavigationData(int startLine, int startColumn, int endLine, int endColumn, bool caretAtEnd)
    {
        StartSelectionLineNumber = startLine;
        StartSelectionColumnNumber = startColumn;
        EndSelectionLineNumber = endLine;
        EndSelectionColumnNumber = endColumn;
        IsCaretAtSelectionEnd = caretAtEnd;
    }

    public int StartSelectionLineNumber { get; }

    public int StartSelectionColumnNumber { get; }

    public int EndSelectionLineNumber { get; }

    public int EndSelectionColumnNumber { get; }

    /// <summary>True when the caret goes to the selection end, false when it goes to the start.</summary>
    public bool IsCaretAtSelectionEnd { get; }

    /// <summary>No selection, only the caret at the given place.</summary>
    public static NavigationData FromCaretPosition(int line, int column) => new(line, column, line, column, true);

    public static NavigationData WhenCaretCoincideToSelectionStart(int startLine, int startColumn, int endLine, int endColumn) =>
        new(startLine, startColumn, endLine, endColumn, false);

    public static NavigationData WhenCaretCoincideToSelectionEnd(int startLine, int startColumn, int endLine, int endColumn) =>
        new(startLine, startColumn, endLine, endColumn, true);
}
