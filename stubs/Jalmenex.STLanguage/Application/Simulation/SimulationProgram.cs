// Stand-in for the ST language library's simulator: builds the program (networks) a simulation runs.
using Jalmenex.STLanguage.Application.Compilation;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Domain.Simulation;
using StParser;

namespace Jalmenex.STLanguage.Application.Simulation;

internal static class SimulationProgram
{
    /// <summary>
    /// One network per unit that has a FUNCTION or FUNCTION_BLOCK, numbered from 1 in the given order: the
    /// statements printed back as CompileProgram does, and the syntax itself for the simulator.
    /// </summary>
    public static BuildProgramResult Build(IEnumerable<CompilationUnit> units)
    {
        var networks = units
            .Where(unit => unit.Pou is not null)
            .Select((unit, index) => new SimulationNetwork(
                new CompiledNetwork(index + 1, unit.SourceFileId, unit.Name, SyntaxPrinter.PrintStatements(unit.Pou!.Body)),
                unit.Pou!))
            .ToList();
        return new BuildProgramResult(networks,
            networks.ToDictionary(network => network.Compiled.Number, network => network.Compiled.UnitName),
            networks.ToDictionary(network => network.Compiled.Number, network => network.Compiled.SourceFileId));
    }

    /// <summary>The unit and every unit it calls or instantiates, directly or not, each once.</summary>
    public static IReadOnlyList<CompilationUnit> WithInvokedUnits(IUnitRepository repository, CompilationUnit unit)
    {
        var found = new List<CompilationUnit> { unit };
        for (var i = 0; i < found.Count; i++)
        {
            found.AddRange(repository.LoadNestedInvokedUnits(found[i].SourceFileId).Where(nested => !found.Contains(nested)).ToList());
        }

        return found;
    }
}
