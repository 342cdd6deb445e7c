// Stand-in for the ST language library: the variables a unit declares.
using StParser.Expressions;
using StParser.Statements;
using StParser.Types;

namespace Jalmenex.STLanguage.Domain.Compilation;

/// <summary>Where a variable is declared: VAR (Local), VAR_INPUT, VAR_IN_OUT or VAR_OUTPUT.</summary>
public enum VariableScope
{
    Local,
    Input,
    InOut,
    Output,
}

public interface IVariable
{
    string Name { get; }

    /// <summary>The type; its ToString() is the ST type text (UDINT, ARRAY[0..3] OF REAL, MyFb).</summary>
    StType Type { get; }

    /// <summary>The documentation of the variable (its &lt;Description&gt; tag), never null.</summary>
    string Description { get; }

    VariableScope Scope { get; }
}

/// <summary>A variable declared in a unit.</summary>
public class Variable : IVariable
{
    internal Variable(DeclarationStatement declaration, StType type, VariableScope scope, int index, string description)
    {
        Declaration = declaration;
        Type = type;
        Scope = scope;
        Index = index;
        Description = description;
    }

    public string Name => Declaration.Name;

    public StType Type { get; }

    public VariableScope Scope { get; }

    /// <summary>The place among all variables of the unit (all sections together), from 0, in declaration order.</summary>
    public int Index { get; }

    public string Description { get; }

    public DeclarationStatement Declaration { get; }

    /// <summary>The initial value after :=, or null.</summary>
    public Expression? InitialValue => Declaration.InitialValue;

    /// <summary>
    /// The declared initial value, or the zero of the type: BOOL false, REAL 0f, UDINT/TIME/DT 0u; an array gives
    /// an object[] with one element per index (the sum of the range lengths), the initial values first;
    /// a function block instance gives null.
    /// </summary>
    public object? GetVariableDefaultValue() => ConstantValues.DefaultValue(Type, InitialValue);

    public override string ToString() => $"{Name}: {Type}";
}

/// <summary>An input, output or local (VAR) variable of a function block.</summary>
public sealed class FunctionBlockTemplateVariable : Variable
{
    internal FunctionBlockTemplateVariable(DeclarationStatement declaration, StType type, VariableScope scope, int index, string description)
        : base(declaration, type, scope, index, description)
    {
    }
}
