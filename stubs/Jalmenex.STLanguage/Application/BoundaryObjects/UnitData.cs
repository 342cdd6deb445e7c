// Stand-in for the ST language library: what the host learns about a unit (code, documentation, invocations, pins).
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Domain.Documentation;

namespace Jalmenex.STLanguage.Application.BoundaryObjects;

public sealed class CompilationUnitData
{
    private CompilationUnitData(string sourceCode, string sourceFileId, string name)
    {
        SourceCode = sourceCode;
        SourceFileId = sourceFileId;
        Name = name;
    }

    public string SourceCode { get; }

    public string SourceFileId { get; }

    public string Name { get; }

    /// <summary>The unit's id and name with <paramref name="sourceCode"/> (the stored document's code).</summary>
    public static CompilationUnitData Create(CompilationUnit unit, string sourceCode) =>
        new(sourceCode, unit.SourceFileId, unit.Name);
}

public sealed class FunctionData
{
    /// <param name="invokedUnitSourceFileIds">The ids of the units the function uses; null when unknown (unchanged).</param>
    public FunctionData(CompilationUnitData unitData, FunctionDocumentation documentation, string[]? invokedUnitSourceFileIds)
    {
        UnitData = unitData;
        Documentation = documentation;
        InvokedUnitSourceFileIds = invokedUnitSourceFileIds;
    }

    public CompilationUnitData UnitData { get; }

    public FunctionDocumentation Documentation { get; }

    public IReadOnlyList<string>? InvokedUnitSourceFileIds { get; }
}

public sealed class FunctionBlockData
{
    /// <param name="invokedUnitSourceFileIds">The ids of the units the function block uses; null when unknown (unchanged).</param>
    public FunctionBlockData(CompilationUnitData unitData, FunctionBlockDocumentation documentation, string[]? invokedUnitSourceFileIds)
    {
        UnitData = unitData;
        Documentation = documentation;
        InvokedUnitSourceFileIds = invokedUnitSourceFileIds;
    }

    public CompilationUnitData UnitData { get; }

    public FunctionBlockDocumentation Documentation { get; }

    public IReadOnlyList<string>? InvokedUnitSourceFileIds { get; }
}

/// <summary>
/// One pin of a unit as the host draws it: <paramref name="Type"/> is the ST type text (e.g. UDINT,
/// ARRAY[0..3] OF REAL), <paramref name="Description"/> the documentation of the variable.
/// </summary>
public sealed record Pin(string Name, string Type, bool IsInput, string Description);
