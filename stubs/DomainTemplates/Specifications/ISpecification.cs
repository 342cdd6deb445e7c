// Stand-in for the domain building-blocks library: a rule a candidate object may satisfy.
namespace DomainTemplates.Specifications;

public interface ISpecification<T>
{
    bool IsSatisfied(T candidate);
}
