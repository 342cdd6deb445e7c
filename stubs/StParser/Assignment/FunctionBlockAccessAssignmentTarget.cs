// Stand-in for the ST parser library: the assignment target inst.member (an input of a function block instance).
using StParser.Expressions;

namespace StParser.Assignment;

/// <summary>An assignment target written <c>name.member</c>.</summary>
public interface IFunctionBlockAccessAssignmentTarget
{
    /// <summary>The name before the dot (the instance).</summary>
    string IdentifierNameBeforeDot { get; }
}

/// <summary>
/// <c>inst.member := ...</c>: a <see cref="VariableExpression"/> whose <see cref="VariableExpression.Name"/> is the
/// instance and whose span covers <c>inst.member</c>.
/// </summary>
public sealed class FunctionBlockAccessAssignmentTarget : VariableExpression, IFunctionBlockAccessAssignmentTarget
{
    public string IdentifierNameBeforeDot => Name;

    public string MemberName { get; internal set; } = string.Empty;

    public TextSpan MemberSpan { get; internal set; }
}
