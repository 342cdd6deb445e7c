// Stand-in for the host's ST-context message library: open a function block's editor at a selection.
using CommandProcessor;

namespace STContext.Messages.Commands;

/// <summary>Opens the function block's editor with the given selection (editor lines and columns).</summary>
public sealed class OpenFunctionBlockCommand : Command
{
    public OpenFunctionBlockCommand(Guid functionBlockId, int startSelectionLineNumber, int startSelectionColumnNumber,
        int endSelectionLineNumber, int endSelectionColumnNumber)
    {
        FunctionBlockId = functionBlockId;
        StartSelectionLineNumber = startSelectionLineNumber;
        StartSelectionColumnNumber = startSelectionColumnNumber;
        EndSelectionLineNumber = endSelectionLineNumber;
        EndSelectionColumnNumber = endSelectionColumnNumber;
    }

    public Guid FunctionBlockId { get; }

    public int StartSelectionLineNumber { get; }

    public int StartSelectionColumnNumber { get; }

    public int EndSelectionLineNumber { get; }

    public int EndSelectionColumnNumber { get; }
}
