// Stand-in for the ST language library: what one unit can name.
using Jalmenex.STLanguage.Domain.SyntaxTree;
using StParser.Types;

namespace Jalmenex.STLanguage.Domain.Compilation;

/// <summary>
/// What a unit can name: every function and function block of the repository (system ones too), its own
/// variables and the system constants. It reads the repository when asked, so it is always current.
/// </summary>
public sealed class UnitEnvironment
{
    private readonly CompilationUnit _owner;
    private readonly IUnitLookup _lookup;

    internal UnitEnvironment(CompilationUnit owner, IUnitLookup lookup)
    {
        _owner = owner;
        _lookup = lookup;
    }

    /// <summary>
    /// The unit's variables as its statements see them, in declaration order. Scope is Local, Input or InOut:
    /// a VAR_OUTPUT variable is written in the statements like a local, so it is reported as Local here
    /// (function block templates keep outputs apart in OutputVariables).
    /// </summary>
    public IEnumerable<IVariable> GetAllVariables() =>
        _owner.Variables.Select(variable => variable.Scope == VariableScope.Output
            ? new BodyVariable(variable.Name, variable.Type, variable.Description, VariableScope.Local)
            : (IVariable)variable);

    public IEnumerable<SystemConstant> GetAllConstants() => SystemConstants.All;

    public IEnumerable<FunctionBlockTemplate> GetAllFunctionBlockTemplates() =>
        _lookup.AllUnits.Select(unit => unit.FunctionBlock).OfType<FunctionBlockTemplate>().Where(template => template.Name.Length > 0);

    public IEnumerable<IFunction> GetAllFunctions() =>
        _lookup.AllUnits.Select(unit => unit.Function).OfType<IFunction>().Where(function => function.Name.Length > 0);

    /// <summary>The unit's own variable with that name (any case), or null (also for "").</summary>
    public Variable? GetVariable(string name) => _owner.GetVariable(name);

    /// <summary>The function block with that name (any case), or null.</summary>
    public FunctionBlockTemplate? GetFunctionBlockTemplate(string name) =>
        GetAllFunctionBlockTemplates().FirstOrDefault(template => Same(template.Name, name));

    /// <summary>The function with that name (any case), or null.</summary>
    public IFunction? GetFunction(string name) => GetAllFunctions().FirstOrDefault(function => Same(function.Name, name));

    private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private sealed record BodyVariable(string Name, StType Type, string Description, VariableScope Scope) : IVariable;
}
