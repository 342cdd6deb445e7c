// Stand-in for the ST language library: analyses units and builds the program for the simulation.
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Domain.Simulation;

namespace Jalmenex.STLanguage.Application;

public interface IProgramBuilder
{
    /// <summary>Checks <paramref name="units"/> again, so their Errors are current.</summary>
    void Analyze(IEnumerable<CompilationUnit> units);

    /// <summary>Builds the program the simulation runs (true for a switch of all open units, false for one file).</summary>
    BuildProgramResult BuildProgram(bool fullProgram);
}

/// <summary>
/// The built program that every simulation environment of one switch shares: one network per unit, numbered
/// from 1, with the unit's name and source file id by network number.
/// </summary>
public class BuildProgramResult
{
    public BuildProgramResult(IReadOnlyList<SimulationNetwork> programCode, IReadOnlyDictionary<int, string> networkToUnitName,
        IReadOnlyDictionary<int, string> networkLocatedFunctions)
    {
        ProgramCode = programCode;
        NetworkToUnitName = networkToUnitName;
        NetworkLocatedFunctions = networkLocatedFunctions;
    }

    public IReadOnlyList<SimulationNetwork> ProgramCode { get; }

    /// <summary>Network number to unit name.</summary>
    public IReadOnlyDictionary<int, string> NetworkToUnitName { get; }

    /// <summary>Network number to the unit's source file id.</summary>
    public IReadOnlyDictionary<int, string> NetworkLocatedFunctions { get; }
}
