// Stand-in for the domain building-blocks library: one handler's registration with DomainEvents.
namespace DomainTemplates;

/// <summary>A live registration with <see cref="DomainEvents"/>; disposing it unregisters the handler.</summary>
public sealed class DomainEventRegistration : IDisposable
{
    private readonly Type _eventType;
    private readonly Action<DomainEvent> _handler;
    private volatile bool _disposed;

    internal DomainEventRegistration(Type eventType, Action<DomainEvent> handler)
    {
        _eventType = eventType;
        _handler = handler;
    }

    /// <summary>Gives one disposable that releases this registration and then <paramref name="other"/>.</summary>
    public IDisposable Union(IDisposable other)
    {
        ArgumentNullException.ThrowIfNull(other);
        return new CombinedDisposable(this, other);
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        DomainEvents.Unregister(this);
    }

    internal void Deliver(DomainEvent ev)
    {
        if (!_disposed && _eventType.IsInstanceOfType(ev))
        {
            _handler(ev);
        }
    }

    private sealed class CombinedDisposable : IDisposable
    {
        private readonly IDisposable _first;
        private readonly IDisposable _second;

        public CombinedDisposable(IDisposable first, IDisposable second)
        {
            _first = first;
            _second = second;
        }

        public void Dispose()
        {
            try
            {
                _first.Dispose();
            }
            finally
            {
                _second.Dispose();
            }
        }
    }
}
