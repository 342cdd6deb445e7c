// Stand-in for the host's ST-context message library: open a function's editor at a selection.
using CommandProcessor;

namespace STContext.Messages.Commands;

/// <summary>Opens the function's editor with the given selection (editor lines and columns).</summary>
public sealed class OpenFunctionCommand : Command
{
    public OpenFunctionCommand(Guid functionId, int startSelectionLineNumber, int startSelectionColumnNumber,
        int endSelectionLineNumber, int endSelectionColumnNumber)
    {
        FunctionId = functionId;
        StartSelectionLineNumber = startSelectionLineNumber;
        StartSelectionColumnNumber = startSelectionColumnNumber;
        EndSelectionLineNumber = endSelectionLineNumber;
        EndSelectionColumnNumber = endSelectionColumnNumber;
    }

    public Guid FunctionId { get; }

    public int StartSelectionLineNumber { get; }

    public int StartSelectionColumnNumber { get; }

    public int EndSelectionLineNumber { get; }

    public int EndSelectionColumnNumber { get; }
}
