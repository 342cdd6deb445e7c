// Stand-in for the ST language library: the program builder (analysis here, building on the simulation side).
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Infrastructure.Adapters.Compilation;

namespace Jalmenex.STLanguage.Application.Adapters;

public sealed class ProgramBuilder : IProgramBuilder
{
    private readonly CompilationUnitsRepository _units;
    private BuildProgramResult? _lastBuild;
    private IReadOnlyList<StParser.Statements.PouStatement?>? _lastBuildUnits;

    public ProgramBuilder(CompilationUnitsRepository units)
    {
        _units = units;
    }

    /// <summary>Checks each unit again against the current repository, so its Errors are current.</summary>
    public void Analyze(IEnumerable<CompilationUnit> units)
    {
        foreach (var unit in units.ToList())
        {
            unit.CheckDeclaration();
        }
    }

    /// <summary>One network per unit of the repository (system units included), in the order they were added.</summary>
    public BuildProgramResult BuildProgram(bool fullProgram)
    {
        // true (every open editor switched to simulation) builds anew; false (one more editor switched while
        // simulating) reuses the last build while no unit was compiled since, so the environments share it.
        var units = _units.AllUnits;
        if (fullProgram || _lastBuild is null || _lastBuildUnits is null ||
            !units.Select(unit => unit.Pou).SequenceEqual(_lastBuildUnits))
        {
            _lastBuild = Jalmenex.STLanguage.Application.Simulation.SimulationProgram.Build(units);
            _lastBuildUnits = units.Select(unit => unit.Pou).ToList();
        }

        return _lastBuild;
    }
}
