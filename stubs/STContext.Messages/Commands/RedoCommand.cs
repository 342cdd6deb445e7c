// Stand-in for the host's ST-context message library: redo the last undone edit in a unit's editor.
using CommandProcessor;

namespace STContext.Messages.Commands;

/// <summary>
/// Redoes the last undone edit in the editor of the unit <see cref="FunctionId"/> (a function or a function block).
/// </summary>
public sealed class RedoCommand : Command
{
    public RedoCommand(Guid functionId)
    {
        FunctionId = functionId;
    }

    public Guid FunctionId { get; }
}
