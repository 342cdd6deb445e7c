// Stand-in for the ST language library: a function's local variable and a function block instance variable.
using Jalmenex.STLanguage.Domain.Compilation;
using StParser.Statements;
using StParser.Types;

namespace Jalmenex.STLanguage.Domain.SyntaxTree;

/// <summary>A VAR variable of a function.</summary>
public sealed class LocalVariable : Variable
{
    internal LocalVariable(DeclarationStatement declaration, StType type, int index, string description)
        : base(declaration, type, VariableScope.Local, index, description)
    {
    }
}

/// <summary>
/// A variable whose type is a function block (<c>inst : MyFb;</c>); <see cref="Variable.Type"/> is a
/// <see cref="FunctionBlockType"/> whose Name is the function block's name as written.
/// </summary>
public sealed class VariableAsFunctionBlockInstance : Variable
{
    internal VariableAsFunctionBlockInstance(DeclarationStatement declaration, FunctionBlockType type, VariableScope scope, int index, string description)
        : base(declaration, type, scope, index, description)
    {
    }

    public new FunctionBlockType Type => (FunctionBlockType)base.Type;
}
