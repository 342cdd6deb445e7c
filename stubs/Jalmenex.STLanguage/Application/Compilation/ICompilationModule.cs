// Stand-in for the ST language library: the compilation module as the editor's application layer sees it.
using DomainTemplates;
using Jalmenex.STLanguage.Application.BoundaryObjects;
using Jalmenex.STLanguage.Domain;
using Jalmenex.STLanguage.Domain.Compilation;
using StParser;

namespace Jalmenex.STLanguage.Application.Compilation;

/// <summary>
/// Keeps every unit compiled. Event delivery: an operation handed an
/// <see cref="IDomainEventHandler{T}"/> calls it directly, once per unit it updated, and does not also raise
/// the event through <see cref="DomainEvents"/>; <see cref="UpdateSources"/> raises
/// <see cref="CompilationUnitUpdatedEvent"/> through DomainEvents; <see cref="AddUnitsBySources"/> raises
/// <see cref="FunctionAdded"/> and <see cref="FunctionBlockAdded"/> through DomainEvents. All synchronously.
/// </summary>
public interface ICompilationModule
{
    /// <summary>The current errors of every user (non-system) unit.</summary>
    IEnumerable<ProgramError> Errors { get; }

    InitialiseBySourcesResponse InitialiseBySources(IEnumerable<UserSourceDocument> functions,
        IEnumerable<UserSourceDocument> functionBlocks, IEnumerable<UserSourceDocument> systemFunctions,
        IEnumerable<UserSourceDocument> systemFunctionBlocks);

    CompilationResult CompileProgram();

    FunctionData AddNewFunction(string sourceFileId, IDomainEventHandler<CompilationUnitUpdatedEvent> handler);

    FunctionBlockData AddNewFunctionBlock(string sourceFileId, IDomainEventHandler<CompilationUnitUpdatedEvent> handler);

    void AddUnitsBySources(IEnumerable<UserSourceDocument> functions, IEnumerable<UserSourceDocument> functionBlocks);

    Task<ICompilationUnit> UpdateUnit(string sourceFileId, string sourceCode,
        IDomainEventHandler<CompilationUnitUpdatedEvent> handler, CancellationToken cancellationToken);

    void UpdateSources(IEnumerable<string> sourceFileIds);

    void RemoveUnit(string sourceFileId, IDomainEventHandler<CompilationUnitUpdatedEvent> handler);
}
