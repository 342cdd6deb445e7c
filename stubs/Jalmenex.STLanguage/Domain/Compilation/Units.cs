// Stand-in for the ST language library: unit kinds, the unit interface, the repository interface and the domain events.
using DomainTemplates;
using Jalmenex.STLanguage.SyntaxTree;
using Jalmenex.STLanguage.Domain.SyntaxTree.Symbols;

namespace Jalmenex.STLanguage.Domain.Compilation;

/// <summary>The kind of a unit. Units the editor edits are functions or function blocks; PROGRAM is not supported.</summary>
public enum UnitType
{
    Function,
    FunctionBlock,
}

/// <summary>A compiled unit as the snippet providers and the editor see it.</summary>
public interface ICompilationUnit
{
    string Name { get; }

    /// <summary>What the unit can name: every function and function block, its own variables, the system constants.</summary>
    UnitEnvironment Environment { get; }

    AbstractSyntaxTree AST { get; }
}

/// <summary>The compiled units. Names are compared ignoring case; an unknown id gives null.</summary>
public interface IUnitRepository
{
    CompilationUnit? LoadBySourceFileId(string sourceFileId);

    /// <summary>Every unit with that name (zero, one, or several when names clash).</summary>
    IEnumerable<CompilationUnit> LoadByName(string unitName);

    bool Contains(string sourceFileId);

    /// <summary>True when the id is the id of a system (library) unit.</summary>
    bool ContainsSystemUnitBySourceFileId(string sourceFileId);

    /// <summary>
    /// The units the unit calls or instantiates directly, each once; never the unit itself, and never a unit
    /// that leads back to it (a cycle, which is an error).
    /// </summary>
    IEnumerable<CompilationUnit> LoadNestedInvokedUnits(string sourceFileId);

    /// <summary>The units that call a function with that name.</summary>
    IEnumerable<CompilationUnit> LoadFunctionUsages(string functionName);

    /// <summary>The units that declare instances of a function block with that name.</summary>
    IEnumerable<CompilationUnit> LoadFunctionBlockUsages(string functionBlockName);

    /// <summary>Every call of a function with that name, in every unit (<see cref="FunctionInvocationSymbol"/>s).</summary>
    IEnumerable<ISymbol> GetFunctionInvocationSymbolsByName(string functionName);

    /// <summary>
    /// Every declaration of an instance of a function block with that name, in every unit
    /// (<see cref="FunctionBlockInstanceDeclarationSymbol"/>s, on the type name).
    /// </summary>
    IEnumerable<ISymbol> GetFunctionBlockDeclarationSymbolsByTemplateName(string functionBlockName);
}

/// <summary>A unit was compiled or checked again.</summary>
public sealed class CompilationUnitUpdatedEvent : DomainEvent
{
    public CompilationUnitUpdatedEvent(string updatedUnitSourceFileId)
    {
        UpdatedUnitSourceFileId = updatedUnitSourceFileId;
    }

    public string UpdatedUnitSourceFileId { get; }
}

/// <summary>
/// The names of the units a unit calls or instantiates changed (recorded in the event store with the
/// <see cref="CompilationUnit"/> as aggregate). The names are those of existing units, spelled as they declare them.
/// </summary>
public sealed class UnitInvocationsChanged : DomainEvent
{
    public UnitInvocationsChanged(IEnumerable<string> invokedUnitNames)
    {
        InvokedUnitNames = invokedUnitNames.ToArray();
    }

    public IEnumerable<string> InvokedUnitNames { get; }
}

/// <summary>A function was added by AddUnitsBySources.</summary>
public sealed class FunctionAdded : DomainEvent
{
    public FunctionAdded(string sourceFileId)
    {
        SourceFileId = sourceFileId;
    }

    public string SourceFileId { get; }
}

/// <summary>A function block was added by AddUnitsBySources.</summary>
public sealed class FunctionBlockAdded : DomainEvent
{
    public FunctionBlockAdded(string sourceFileId)
    {
        SourceFileId = sourceFileId;
    }

    public string SourceFileId { get; }
}

/// <summary>Gives a unit the other units, so its environment and its checks see them.</summary>
internal interface IUnitLookup
{
    IReadOnlyList<CompilationUnit> AllUnits { get; }
}
