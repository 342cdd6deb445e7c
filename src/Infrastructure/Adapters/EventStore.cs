/*
 * Keeps domain events in memory, each paired with the aggregate object it was appended for, in
 * append order. Events can be read grouped by aggregate, or extracted and removed for one
 * aggregate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DomainTemplates;
using Jalmenex.STLanguage.Application;

namespace Jalmenex.STEditor.Infrastructure.Adapters;

public sealed class EventStore : IEventStore
{
    private readonly List<EventWrapper> _events;

    public EventStore()
    {
        _events = new List<EventWrapper>();
    }

    public void AppendEventToStream(object aggregate, DomainEvent @event)
    {
        if (aggregate == null)
            throw new ArgumentNullException(nameof(aggregate));

        if (@event == null)
            throw new ArgumentNullException(nameof(@event));

        _events.Add(new EventWrapper(aggregate, @event));
    }

    public IEnumerable<RecordedEvents<TEvent>> GetProjectionByEventType<TEvent>() where TEvent : DomainEvent
    {
        // Evaluated lazily on enumeration. Grouping uses the aggregate's Equals and GetHashCode,
        // and each group keeps append order.
        return _events.Where(item => item.Event is TEvent).GroupBy(item => item.Aggregate,
            item => (TEvent)item.Event).Select(item =>
            new RecordedEvents<TEvent>(item.Key, item.Select(e => e)));
    }

    public IEnumerable<TEvent> ExtractAllEventsByAggregate<TEvent>(object aggregate) where TEvent : DomainEvent
    {
        // The ToArray snapshot lets the loop remove from _events while iterating. Each event is
        // removed only when the caller asks for the next item, so a caller that stops early leaves
        // the last returned event and all later ones stored.
        foreach (var ev in _events.Where(item => item.Event is TEvent).ToArray())
        {
            if (!Equals(ev.Aggregate, aggregate)) continue;

            yield return (TEvent)ev.Event;
            _events.Remove(ev);
        }
    }


    private sealed class EventWrapper
    {
        public object Aggregate { get; }

        public DomainEvent Event { get; }

        public EventWrapper(object aggregate, DomainEvent @event)
        {
            Aggregate = aggregate;
            Event = @event;
        }
    }
}
