// Stand-in for the ST language library: the in-memory repository of compiled units.
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Domain.SyntaxTree.Symbols;

namespace Jalmenex.STLanguage.Infrastructure.Adapters.Compilation;

/// <summary>Gives the unit of a source file id to the editor's presenters.</summary>
public interface IUnitCollection
{
    /// <summary>The unit with that id, or null.</summary>
    CompilationUnit? GetCompilationUnit(string sourceFileId);
}

/// <summary>
/// The units in the order they were added. Names are compared ignoring case. Usage queries read the symbols
/// of the units' last check; the symbol queries leave system units out (the host does not edit them).
/// </summary>
public sealed class CompilationUnitsRepository : IUnitRepository, IUnitCollection, IUnitLookup
{
    private readonly object _gate = new();
    private readonly List<CompilationUnit> _units = new();

    /// <summary>Every unit, system units included, in the order they were added.</summary>
    public IReadOnlyList<CompilationUnit> AllUnits
    {
        get
        {
            lock (_gate)
            {
                return _units.ToArray();
            }
        }
    }

    public CompilationUnit? LoadBySourceFileId(string sourceFileId) =>
        AllUnits.FirstOrDefault(unit => unit.SourceFileId == sourceFileId);

    public CompilationUnit? GetCompilationUnit(string sourceFileId) => LoadBySourceFileId(sourceFileId);

    public IEnumerable<CompilationUnit> LoadByName(string unitName) =>
        AllUnits.Where(unit => Same(unit.Name, unitName)).ToList();

    public bool Contains(string sourceFileId) => LoadBySourceFileId(sourceFileId) is not null;

    public bool ContainsSystemUnitBySourceFileId(string sourceFileId) => LoadBySourceFileId(sourceFileId) is { IsSystem: true };

    public IEnumerable<CompilationUnit> LoadNestedInvokedUnits(string sourceFileId)
    {
        var all = AllUnits;
        var unit = all.FirstOrDefault(candidate => candidate.SourceFileId == sourceFileId);
        if (unit is null)
        {
            return Array.Empty<CompilationUnit>();
        }

        return unit.InvokedUnitNames
            .SelectMany(name => all.Where(candidate => Same(candidate.Name, name)))
            .Where(candidate => candidate != unit)
            .Distinct()
            .ToList();
    }

    public IEnumerable<CompilationUnit> LoadFunctionUsages(string functionName) =>
        AllUnits.Where(unit => unit.Symbols.OfType<FunctionInvocationSymbol>().Any(symbol => Same(symbol.Name, functionName))).ToList();

    public IEnumerable<CompilationUnit> LoadFunctionBlockUsages(string functionBlockName) =>
        AllUnits.Where(unit => unit.Symbols.OfType<FunctionBlockInstanceDeclarationSymbol>().Any(symbol => Same(symbol.Name, functionBlockName))).ToList();

    public IEnumerable<ISymbol> GetFunctionInvocationSymbolsByName(string functionName) =>
        AllUnits.Where(unit => !unit.IsSystem)
            .SelectMany(unit => unit.Symbols.OfType<FunctionInvocationSymbol>())
            .Where(symbol => Same(symbol.Name, functionName))
            .Cast<ISymbol>()
            .ToList();

    public IEnumerable<ISymbol> GetFunctionBlockDeclarationSymbolsByTemplateName(string functionBlockName) =>
        AllUnits.Where(unit => !unit.IsSystem)
            .SelectMany(unit => unit.Symbols.OfType<FunctionBlockInstanceDeclarationSymbol>())
            .Where(symbol => Same(symbol.Name, functionBlockName))
            .Cast<ISymbol>()
            .ToList();

    internal void Add(CompilationUnit unit)
    {
        lock (_gate)
        {
            _units.Add(unit);
        }
    }

    internal void Remove(string sourceFileId)
    {
        lock (_gate)
        {
            _units.RemoveAll(unit => unit.SourceFileId == sourceFileId);
        }
    }

    internal void Clear()
    {
        lock (_gate)
        {
            _units.Clear();
        }
    }

    private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}
