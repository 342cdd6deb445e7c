// Stand-in for the ST language library's simulator: runs one step of a function for the host.
using Jalmenex.STLanguage.Application.Testing.Domain.BoundaryObjects;
using Jalmenex.STLanguage.Domain.BoundaryObjects;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Domain.Simulation;

namespace Jalmenex.STLanguage.Application.Simulation;

public sealed class SimulateFunctionService
{
    private readonly IUnitRepository _units;
    private readonly ISimulateService _simulator;

    public SimulateFunctionService(IUnitRepository units, ISimulateService simulator)
    {
        _units = units;
        _simulator = simulator;
    }

    /// <summary>
    /// Runs the function once with the stack's values as its arguments (declaration order). The response stack
    /// holds the function's result first, then every argument's value after the step (VAR_IN_OUT may change).
    /// Throws SimulationException for a fault of the program, InvalidOperationException when it cannot run.
    /// </summary>
    public SimulateFunctionResponse Simulate(SimulateFunctionRequest request)
    {
        var unit = _units.LoadBySourceFileId(request.FunctionId)
                   ?? throw new InvalidOperationException($"There is no function with the id {request.FunctionId}");
        var function = unit.Function ?? throw new InvalidOperationException($"{unit.Name} is not a valid function");
        var units = SimulationProgram.WithInvokedUnits(_units, unit);
        if (units.FirstOrDefault(candidate => !candidate.IsSystem && candidate.Errors.Any()) is { } faulty)
        {
            throw new InvalidOperationException($"The function cannot run because {faulty.Name} has errors");
        }

        var program = SimulationProgram.Build(units);
        var environment = new SimulationEnvironment(program.ProgramCode, program.NetworkToUnitName, program.NetworkLocatedFunctions,
            unit.SourceFileId);
        SimulationVariables.AddFunctionVariables(environment, function, request.Stack);

        _simulator.SimulateFunction(new SimulationData(environment, request.CurrentTime, request.CurrentDateTime), unit.SourceFileId);

        return new SimulateFunctionResponse(environment.LoadAllFunctionVariables()
            .Take(1 + function.Arguments.Count())
            .Select(variable => variable switch
            {
                SimulationFunctionArrayVariable array => array.DisplayedValues,
                SimulationFunctionVariable scalar => scalar.DisplayedValue,
                _ => throw new InvalidOperationException()
            })
            .ToArray());
    }
}
