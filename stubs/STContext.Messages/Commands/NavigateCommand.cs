// Stand-in for the host's ST-context message library: select a range in a unit's editor.
using CommandProcessor;

namespace STContext.Messages.Commands;

/// <summary>
/// Selects <see cref="SelectionPosition"/> in the editor of the unit <see cref="UnitUid"/>, the caret at its end.
/// </summary>
public sealed class NavigateCommand : Command
{
    public NavigateCommand(Guid unitUid, NavigationData selectionPosition)
    {
        UnitUid = unitUid;
        SelectionPosition = selectionPosition;
    }

    public Guid UnitUid { get; }

    public NavigationData SelectionPosition { get; }
}
