// Stand-in for the ST language library: the store of domain events per aggregate that the editor implements.
using DomainTemplates;

namespace Jalmenex.STLanguage.Application;

public interface IEventStore
{
    void AppendEventToStream(object aggregate, DomainEvent @event);

    IEnumerable<RecordedEvents<TEvent>> GetProjectionByEventType<TEvent>() where TEvent : DomainEvent;

    /// <summary>The events of type <typeparamref name="TEvent"/> recorded for <paramref name="aggregate"/>, removed as they are read.</summary>
    IEnumerable<TEvent> ExtractAllEventsByAggregate<TEvent>(object aggregate) where TEvent : DomainEvent;
}
