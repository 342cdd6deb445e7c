// Stand-in for the ST parser library: assignments, calls, EXIT/CONTINUE/RETURN and unreadable statements.
using StParser.Expressions;

namespace StParser.Statements;

/// <summary>
/// <c>target := expression;</c>. The target is a child node under the assignment (before the expression).
/// <see cref="Target"/> is a <see cref="VariableExpression"/>; <c>inst.member := ...</c> gives a target that is an
/// <see cref="StParser.Assignment.IFunctionBlockAccessAssignmentTarget"/>, <c>a[i] := ...</c> an
/// <see cref="ArrayElementExpression"/>.
/// </summary>
public sealed class AssignmentStatement : Statement
{
    public VariableExpression Target { get; internal set; } = null!;

    /// <summary>The right-hand side; an <see cref="InvalidExpression"/> when it is missing.</summary>
    public Expression Expression { get; internal set; } = null!;

    public override IEnumerable<ISyntaxNode> Children => new ISyntaxNode[] { Target, Expression };
}

/// <summary>
/// A call in statement position, <c>name(...)</c>: a function block instance call (<c>inst(in1 := x, out1 => y)</c>)
/// or a function call whose result is not used (<c>f(a, b)</c>). The span covers <c>name(</c> and the arguments
/// read so far, so a just-typed '(' is inside it.
/// </summary>
public sealed class IdentifierInvocationStatement : Statement
{
    public string Name { get; internal set; } = string.Empty;

    public TextSpan NameSpan { get; internal set; }

    public IReadOnlyList<CallArgument> Arguments { get; internal set; } = Array.Empty<CallArgument>();

    public override IEnumerable<ISyntaxNode> Children => Arguments.Select(argument => argument.Value);
}

/// <summary>
/// A statement that stops after a dot, <c>inst.</c>, or has no := after <c>inst.member</c>: what is typed while
/// writing <c>inst.member := ...</c>. <see cref="Name"/> is the name before the dot.
/// </summary>
public sealed class InvalidAssignmentByDotStatement : Statement
{
    public string Name { get; internal set; } = string.Empty;

    public TextSpan NameSpan { get; internal set; }

    /// <summary>The name after the dot, empty when none is typed yet.</summary>
    public string MemberName { get; internal set; } = string.Empty;

    public TextSpan MemberSpan { get; internal set; }
}

/// <summary>Text that cannot be read as a statement; the expression read from it, if any, is its child.</summary>
public sealed class InvalidStatement : Statement
{
    public Expression? Expression { get; internal set; }

    public override IEnumerable<ISyntaxNode> Children =>
        Expression is null ? Array.Empty<ISyntaxNode>() : new ISyntaxNode[] { Expression };
}

/// <summary>EXIT; leaves the innermost loop.</summary>
public sealed class ExitStatement : Statement
{
}

/// <summary>CONTINUE; goes on with the next pass of the innermost loop.</summary>
public sealed class ContinueStatement : Statement
{
}

/// <summary>RETURN; leaves the unit.</summary>
public sealed class ReturnStatement : Statement
{
}
