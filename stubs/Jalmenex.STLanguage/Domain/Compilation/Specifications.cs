// Stand-in for the ST language library: the rules a unit must satisfy before the host hears about it.
using DomainTemplates.Specifications;

namespace Jalmenex.STLanguage.Domain.Compilation;

/// <summary>The unit is a function written as one, with a name and no error in its header, documentation or declarations.</summary>
public sealed class FunctionDeclarationValidSpecification : ISpecification<CompilationUnit>
{
    public bool IsSatisfied(CompilationUnit candidate) =>
        candidate.Type == UnitType.Function && candidate.Function is { Name.Length: > 0 } && !candidate.HasDeclarationErrors;
}

/// <summary>The unit is a function block written as one, with a name and no error in its header, documentation or declarations.</summary>
public sealed class FunctionBlockDeclarationValidSpecification : ISpecification<CompilationUnit>
{
    public bool IsSatisfied(CompilationUnit candidate) =>
        candidate.Type == UnitType.FunctionBlock && candidate.FunctionBlock is { Name.Length: > 0 } && !candidate.HasDeclarationErrors;
}

/// <summary>No other unit of the repository has the candidate's name (ignoring case).</summary>
public sealed class UniqueUnitNameSpecification : ISpecification<CompilationUnit>
{
    private readonly IUnitRepository _repository;

    public UniqueUnitNameSpecification(IUnitRepository repository)
    {
        _repository = repository;
    }

    public bool IsSatisfied(CompilationUnit candidate) =>
        !_repository.LoadByName(candidate.Name).Any(unit => unit.SourceFileId != candidate.SourceFileId);
}
