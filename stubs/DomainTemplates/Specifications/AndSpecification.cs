// Stand-in for the domain building-blocks library: a rule satisfied when all of its parts are.
namespace DomainTemplates.Specifications;

/// <summary>Satisfied when every one of its specifications is (so also when it has none); stops at the first that is not.</summary>
public sealed class AndSpecification<T> : ISpecification<T>
{
    private readonly ISpecification<T>[] _specifications;

    public AndSpecification(params ISpecification<T>[] specifications)
    {
        ArgumentNullException.ThrowIfNull(specifications);
        _specifications = specifications.ToArray();
    }

    public bool IsSatisfied(T candidate)
    {
        return _specifications.All(specification => specification.IsSatisfied(candidate));
    }
}
