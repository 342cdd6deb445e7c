// Stand-in for the host's ST-context message library: undo the last edit in a unit's editor.
using CommandProcessor;

namespace STContext.Messages.Commands;

/// <summary>
/// Undoes the last edit in the editor of the unit <see cref="FunctionId"/> (a function or a function block).
/// </summary>
public sealed class UndoCommand : Command
{
    public UndoCommand(Guid functionId)
    {
        FunctionId = functionId;
    }

    public Guid FunctionId { get; }
}
