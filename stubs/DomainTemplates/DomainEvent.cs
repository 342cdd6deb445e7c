// Stand-in for the domain building-blocks library: the base of every domain event.
namespace DomainTemplates;

/// <summary>Something that happened in the domain; raised through <see cref="DomainEvents.Raise{T}"/>.</summary>
public abstract class DomainEvent
{
}
