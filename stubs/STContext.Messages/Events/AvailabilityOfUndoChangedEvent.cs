// Stand-in for the host's ST-context message library: whether a unit's editor can undo.
using CommandProcessor;

namespace STContext.Messages.Events;

public sealed class AvailabilityOfUndoChangedEvent : Event
{
    public AvailabilityOfUndoChangedEvent(Guid unitId, bool canUndo)
    {
        UnitId = unitId;
        CanUndo = canUndo;
    }

    public Guid UnitId { get; }

    public bool CanUndo { get; }
}
