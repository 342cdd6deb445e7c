// Stand-in for the domain building-blocks library: the events an event store recorded for one aggregate.
namespace DomainTemplates;

/// <summary>The events of one type recorded for <see cref="Aggregate"/>, in the order they were appended.</summary>
public sealed class RecordedEvents<TEvent> where TEvent : DomainEvent
{
    public RecordedEvents(object aggregate, IEnumerable<TEvent> events)
    {
        Aggregate = aggregate ?? throw new ArgumentNullException(nameof(aggregate));
        Events = events ?? throw new ArgumentNullException(nameof(events));
    }

    public object Aggregate { get; }

    public IEnumerable<TEvent> Events { get; }
}
