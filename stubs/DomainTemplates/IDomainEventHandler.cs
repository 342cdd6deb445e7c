// Stand-in for the domain building-blocks library: a handler of one kind of domain event.
namespace DomainTemplates;

public interface IDomainEventHandler<T> where T : DomainEvent
{
    void Handle(T ev);
}
