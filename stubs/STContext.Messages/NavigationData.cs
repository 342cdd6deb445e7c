// Stand-in for the host's ST-context message library: a selection in a unit, in editor lines and columns.
namespace STContext.Messages;

/// <summary>A selection from a start to an end position; lines and columns are as the editor counts them.</summary>
public sealed class NavigationData
{
    public NavigationData(int startSelectionLineNumber, int startSelectionColumnNumber, int endSelectionLineNumber,
        int endSelectionColumnNumber)
    {
        StartSelectionLineNumber = startSelectionLineNumber;
        StartSelectionColumnNumber = startSelectionColumnNumber;
        EndSelectionLineNumber = endSelectionLineNumber;
        EndSelectionColumnNumber = endSelectionColumnNumber;
    }

    public int StartSelectionLineNumber { get; }

    public int StartSelectionColumnNumber { get; }

    public int EndSelectionLineNumber { get; }

    public int EndSelectionColumnNumber { get; }
}
