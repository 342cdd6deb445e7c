// Stand-in for the ST language library: what a function and a function block offer to other units.
using Jalmenex.STLanguage.Domain.Documentation;
using Jalmenex.STLanguage.Domain.SyntaxTree;
using StParser.Types;

namespace Jalmenex.STLanguage.Domain.Compilation;

/// <summary>A function as other units see it.</summary>
public interface IFunction
{
    string Name { get; }

    /// <summary>The return type.</summary>
    StType Type { get; }

    /// <summary>The inputs (VAR_INPUT and VAR_IN_OUT), in declaration order.</summary>
    IEnumerable<Variable> Arguments { get; }

    /// <summary>The VAR variables.</summary>
    IEnumerable<LocalVariable> Locals { get; }

    FunctionDocumentation Documentation { get; }
}

internal sealed class FunctionDeclaration : IFunction
{
    public FunctionDeclaration(string name, StType type, IReadOnlyList<Variable> arguments, IReadOnlyList<LocalVariable> locals,
        FunctionDocumentation documentation)
    {
        Name = name;
        Type = type;
        Arguments = arguments;
        Locals = locals;
        Documentation = documentation;
    }

    public string Name { get; }

    public StType Type { get; }

    public IEnumerable<Variable> Arguments { get; }

    public IEnumerable<LocalVariable> Locals { get; }

    public FunctionDocumentation Documentation { get; }
}

/// <summary>A function block as other units see it: its variables by section and the instances it holds.</summary>
public sealed class FunctionBlockTemplate
{
    internal FunctionBlockTemplate(string name, FunctionBlockDocumentation documentation, IReadOnlyList<Variable> variables)
    {
        Name = name;
        Documentation = documentation;
        Variables = variables;
    }

    public string Name { get; }

    public FunctionBlockDocumentation Documentation { get; }

    /// <summary>Every variable in declaration order (their Index is their place here).</summary>
    public IReadOnlyList<Variable> Variables { get; }

    public IEnumerable<FunctionBlockTemplateVariable> InputVariables => Of(VariableScope.Input);

    public IEnumerable<FunctionBlockTemplateVariable> OutputVariables => Of(VariableScope.Output);

    public IEnumerable<FunctionBlockTemplateVariable> LocalVariables => Of(VariableScope.Local);

    /// <summary>The instances of other function blocks declared in VAR.</summary>
    public IEnumerable<VariableAsFunctionBlockInstance> FunctionBlockInstances =>
        Variables.OfType<VariableAsFunctionBlockInstance>().Where(variable => variable.Scope == VariableScope.Local);

    /// <summary>The variable with that name (any case), or null.</summary>
    public Variable? GetVariable(string name) =>
        Variables.FirstOrDefault(variable => string.Equals(variable.Name, name, StringComparison.OrdinalIgnoreCase));

    private IEnumerable<FunctionBlockTemplateVariable> Of(VariableScope scope) =>
        Variables.OfType<FunctionBlockTemplateVariable>().Where(variable => variable.Scope == scope);
}
