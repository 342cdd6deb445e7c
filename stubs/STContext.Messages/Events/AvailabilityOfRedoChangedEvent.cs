// Stand-in for the host's ST-context message library: whether a unit's editor can redo.
using CommandProcessor;

namespace STContext.Messages.Events;

public sealed class AvailabilityOfRedoChangedEvent : Event
{
    public AvailabilityOfRedoChangedEvent(Guid unitId, bool canRedo)
    {
        UnitId = unitId;
        CanRedo = canRedo;
    }

    public Guid UnitId { get; }

    public bool CanRedo { get; }
}
