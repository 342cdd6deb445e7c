// Stand-in for the ST language library: a selection to show in an editor, with the caret at one end.
namespace Jalmenex.STLanguage.Application.BoundaryObjects;

/// <summary>
/// A selection (lines and columns 1-based) from its anchor, the start, to its end, where the caret goes:
/// the editor reads only these four numbers and puts the caret at the end.
/// </summary>
public sealed class NavigationData
{
    private NavigationData(int startLine, int startColumn, int endLine, int endColumn)
    {
        StartSelectionLineNumber = startLine;
        StartSelectionColumnNumber = startColumn;
        EndSelectionLineNumber = endLine;
        EndSelectionColumnNumber = endColumn;
    }

    public int StartSelectionLineNumber { get; }

    public int StartSelectionColumnNumber { get; }

    public int EndSelectionLineNumber { get; }

    public int EndSelectionColumnNumber { get; }

    /// <summary>No selection, only the caret at the given place.</summary>
    public static NavigationData FromCaretPosition(int line, int column) => new(line, column, line, column);

    /// <summary>The same range with the caret at its start: the two ends come back swapped.</summary>
    public static NavigationData WhenCaretCoincideToSelectionStart(int startLine, int startColumn, int endLine, int endColumn) =>
        new(endLine, endColumn, startLine, startColumn);

    public static NavigationData WhenCaretCoincideToSelectionEnd(int startLine, int startColumn, int endLine, int endColumn) =>
        new(startLine, startColumn, endLine, endColumn);
}
