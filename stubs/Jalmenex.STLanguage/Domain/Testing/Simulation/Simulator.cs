// Stand-in for the ST language library's simulator: runs one step of a function or function block.
using Jalmenex.STLanguage.Domain.BoundaryObjects;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Domain.Simulation;

namespace Jalmenex.STLanguage.Domain.Testing.Simulation;

/// <summary>
/// Interprets the unit's statements once over the environment's variables. Units come from the environment's
/// program (its networks), or from the unit repository when the program lacks one. A fault of the program
/// throws SimulationException and leaves the faulting unit and line in the environment until its Reset.
/// </summary>
public sealed class Simulator : ISimulateService
{
    private readonly IUnitRepository _units;

    public Simulator(IUnitRepository units)
    {
        _units = units;
    }

    public void SimulateFunction(SimulationData data, string sourceFileId)
    {
        var (interpreter, unit) = Prepare(data.Environment, sourceFileId);
        interpreter.RunFunction(unit);
    }

    public void SimulateFunctionBlock(SimulationData data, string sourceFileId, int fbInstanceId)
    {
        var (interpreter, unit) = Prepare(data.Environment, sourceFileId);
        interpreter.RunFunctionBlock(unit, fbInstanceId);
    }

    private (Interpreter Interpreter, SimulatedUnit Unit) Prepare(SimulationEnvironment environment, string sourceFileId)
    {
        var units = environment.ProgramCode
            .Select(network => new SimulatedUnit(network.Syntax.Name, network.Compiled.SourceFileId, network.Syntax))
            .ToList();
        var unit = units.FirstOrDefault(candidate => candidate.SourceFileId == sourceFileId)
                   ?? FromRepository(_units.LoadBySourceFileId(sourceFileId))
                   ?? throw new InvalidOperationException($"There is no unit of the file {sourceFileId} to simulate");
        var interpreter = new Interpreter(environment,
            name => units.FirstOrDefault(candidate => string.Equals(candidate.Name, name, StringComparison.OrdinalIgnoreCase))
                    ?? _units.LoadByName(name).Select(FromRepository).FirstOrDefault(candidate => candidate is not null),
            name => SystemConstants.Find(name) is SystemFloatConstant constant ? constant.Value : null);
        return (interpreter, unit);
    }

    private static SimulatedUnit? FromRepository(CompilationUnit? unit) =>
        unit?.Pou is { } pou ? new SimulatedUnit(unit.Name, unit.SourceFileId, pou) : null;
}
