// Stand-in for the ST language library's simulator: fills an environment with a unit's variables.
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Domain.Simulation;
using Jalmenex.STLanguage.Domain.Testing.Simulation;
using StParser.Types;

namespace Jalmenex.STLanguage.Application.Simulation;

/// <summary>Creates a unit's variables in an environment the way the editor's switch to simulation does.</summary>
internal static class SimulationVariables
{
    /// <summary>
    /// The output (named after the function) first, then the arguments with <paramref name="argumentValues"/>
    /// (default values where none is given), then the locals.
    /// </summary>
    public static void AddFunctionVariables(SimulationEnvironment environment, IFunction function, IReadOnlyList<object?> argumentValues)
    {
        environment.AddVariable(CreateFunctionVariable(function.Name, function.Name, function.Type, null));
        var arguments = function.Arguments.ToList();
        for (var i = 0; i < arguments.Count; i++)
        {
            var value = i < argumentValues.Count ? argumentValues[i] : arguments[i].GetVariableDefaultValue();
            environment.AddVariable(CreateFunctionVariable(arguments[i].Name, function.Name, arguments[i].Type, value));
        }

        foreach (var local in function.Locals.Where(local => arguments.All(argument =>
                     !string.Equals(argument.Name, local.Name, StringComparison.OrdinalIgnoreCase))))
        {
            environment.AddVariable(CreateFunctionVariable(local.Name, function.Name, local.Type, local.GetVariableDefaultValue()));
        }
    }

    /// <summary>
    /// The variables of a new instance of the function block (inputs, outputs, locals at their default values), and
    /// for each instance it declares a variable holding the nested instance's id, followed by that instance's
    /// variables. Gives the new instance's id.
    /// </summary>
    public static int AddFunctionBlockVariables(SimulationEnvironment environment, CompilationUnit unit, IUnitRepository repository,
        FbInstanceIdGenerator ids, int depth = 0)
    {
        var template = unit.FunctionBlock ?? throw new InvalidOperationException($"{unit.Name} is not a valid function block");
        if (depth > Interpreter.MaxCallDepth)
        {
            throw new InvalidOperationException($"The function block {unit.Name} contains itself");
        }

        var instanceId = ids.GenerateNextId();
        foreach (var variable in template.InputVariables.Union(template.OutputVariables).Union(template.LocalVariables))
        {
            var identifier = new FbVariableIdentificator(variable.Index, instanceId);
            var name = new VariableName(variable.Name, unit.Name);
            environment.AddFunctionBlockVariable(variable.Type is ArrayType arrayType
                ? new SimulationFunctionBlockArrayVariable((object[])variable.GetVariableDefaultValue()!, identifier, arrayType, name, unit.SourceFileId)
                : new SimulationFunctionBlockVariable(variable.GetVariableDefaultValue()!, identifier, variable.Type, name, unit.SourceFileId));
        }

        foreach (var instance in template.FunctionBlockInstances)
        {
            var nestedUnit = repository.LoadByName(instance.Type.Name).FirstOrDefault(candidate => candidate.Type == UnitType.FunctionBlock)
                             ?? throw new InvalidOperationException($"The function block {instance.Type.Name} is not known");
            var instanceVariable = new SimulationFunctionBlockVariable(0u, new FbVariableIdentificator(instance.Index, instanceId),
                instance.Type, new VariableName(instance.Name, unit.Name), unit.SourceFileId);
            environment.AddFunctionBlockVariable(instanceVariable);
            instanceVariable.DisplayedValue = (uint)AddFunctionBlockVariables(environment, nestedUnit, repository, ids, depth + 1);
        }

        return instanceId;
    }

    private static BaseSimulationFunctionVariable CreateFunctionVariable(string name, string functionName, StType type, object? value)
    {
        var variableName = new VariableName(name, functionName);
        return type is ArrayType
            ? new SimulationFunctionArrayVariable(variableName, type, value as Array ?? (object[])ConstantValues.Zero(type)!)
            : new SimulationFunctionVariable(variableName, value, type);
    }
}
