// Stand-in for the ST language library's simulator: runs one step of a function block instance for the host.
using Jalmenex.STLanguage.Application.Testing.Domain.BoundaryObjects;
using Jalmenex.STLanguage.Domain.BoundaryObjects;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Domain.Simulation;
using StParser.Statements;

namespace Jalmenex.STLanguage.Application.Simulation;

public sealed class SimulateFunctionBlockService
{
    private readonly IUnitRepository _units;
    private readonly ISimulateService _simulator;
    private readonly Dictionary<(string TemplateId, int InstanceId), Instance> _instances = new();

    public SimulateFunctionBlockService(IUnitRepository units, ISimulateService simulator)
    {
        _units = units;
        _simulator = simulator;
    }

    /// <summary>
    /// Runs the host's instance once. The request's variables (lower-case names; inputs, outputs or locals) are
    /// set first; the response holds every input, output and local by lower-case name after the step. Nested
    /// instances keep their state from step to step per (function block, instance id) until the units change.
    /// Throws SimulationException for a fault of the program, InvalidOperationException when it cannot run.
    /// </summary>
    public SimulateFunctionBlockResponse Simulate(SimulateFunctionBlockRequest request)
    {
        var instance = LoadInstance(request.TemplateFunctionBlockId, request.InstanceId);
        var variables = instance.Environment.LoadAllFbVariables()
            .Where(variable => variable.Identifier.FbInstanceId == instance.Id && variable.Type is not StParser.Types.FunctionBlockType)
            .ToList();
        foreach (var (name, value) in request.Variables)
        {
            switch (variables.FirstOrDefault(variable => string.Equals(variable.Name.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                case SimulationFunctionBlockArrayVariable array when value is Array values:
                    for (var i = 0; i < Math.Min(values.Length, array.Length); i++)
                    {
                        array.UpdateDisplayedValueByIndex(values.GetValue(i)!, i);
                    }

                    break;
                case SimulationFunctionBlockVariable scalar:
                    scalar.DisplayedValue = value;
                    break;
            }
        }

        instance.Environment.Reset();
        _simulator.SimulateFunctionBlock(new SimulationData(instance.Environment, request.CurrentTime, request.CurrentDateTime),
            instance.SourceFileId, instance.Id);

        return new SimulateFunctionBlockResponse(variables.ToDictionary(variable => variable.Name.Name.ToLowerInvariant(),
            variable => variable switch
            {
                SimulationFunctionBlockArrayVariable array => array.DisplayedValues,
                SimulationFunctionBlockVariable scalar => scalar.DisplayedValue,
                _ => throw new InvalidOperationException()
            }));
    }

    /// <summary>The environment of the host's instance; made anew for a new instance or when a unit it uses was compiled again.</summary>
    private Instance LoadInstance(string templateId, int instanceId)
    {
        var unit = _units.LoadBySourceFileId(templateId)
                   ?? throw new InvalidOperationException($"There is no function block with the id {templateId}");
        var units = SimulationProgram.WithInvokedUnits(_units, unit);
        var syntax = units.Select(candidate => candidate.Pou).ToList();
        if (_instances.TryGetValue((templateId, instanceId), out var known) && known.Syntax.SequenceEqual(syntax))
        {
            return known;
        }

        if (units.FirstOrDefault(candidate => !candidate.IsSystem && candidate.Errors.Any()) is { } faulty)
        {
            throw new InvalidOperationException($"The function block cannot run because {faulty.Name} has errors");
        }

        var program = SimulationProgram.Build(units);
        var environment = new SimulationEnvironment(program.ProgramCode, program.NetworkToUnitName, program.NetworkLocatedFunctions,
            unit.SourceFileId);
        var id = SimulationVariables.AddFunctionBlockVariables(environment, unit, _units, new FbInstanceIdGenerator());
        var instance = new Instance(environment, id, unit.SourceFileId, syntax);
        _instances[(templateId, instanceId)] = instance;
        return instance;
    }

    private sealed record Instance(SimulationEnvironment Environment, int Id, string SourceFileId, IReadOnlyList<PouStatement?> Syntax);
}
