// Stand-in for the domain building-blocks library: the process-wide registry that delivers domain events.
namespace DomainTemplates;

/// <summary>
/// Delivers raised domain events to the handlers registered at that moment. The registry is one list
/// for the whole process (not per thread), so a registration made before an <c>await</c> still sees
/// events raised after it on another thread.
/// </summary>
public static class DomainEvents
{
    private static readonly object Gate = new();
    private static readonly List<DomainEventRegistration> Registrations = new();

    /// <summary>
    /// Registers <paramref name="handler"/> for events of type <typeparamref name="T"/> and its
    /// subtypes until the returned registration is disposed.
    /// </summary>
    public static DomainEventRegistration RegisterHandler<T>(Action<T> handler) where T : DomainEvent
    {
        ArgumentNullException.ThrowIfNull(handler);

        var registration = new DomainEventRegistration(typeof(T), ev => handler((T)ev));
        lock (Gate)
        {
            Registrations.Add(registration);
        }

        return registration;
    }

    /// <summary>
    /// Calls, on the raising thread and in registration order, every live registration whose event
    /// type <paramref name="ev"/> is an instance of. A handler may register or dispose registrations
    /// meanwhile: delivery walks a copy of the list and skips a registration disposed before its turn.
    /// An exception from a handler stops the delivery and reaches the caller.
    /// </summary>
    public static void Raise<T>(T ev) where T : DomainEvent
    {
        ArgumentNullException.ThrowIfNull(ev);

        DomainEventRegistration[] snapshot;
        lock (Gate)
        {
            snapshot = Registrations.ToArray();
        }

        foreach (var registration in snapshot)
        {
            registration.Deliver(ev);
        }
    }

    internal static void Unregister(DomainEventRegistration registration)
    {
        lock (Gate)
        {
            Registrations.Remove(registration);
        }
    }
}
