// Stand-in for the ST parser library: the expressions of ST.
using StParser.Types;

namespace StParser.Expressions;

/// <summary>Base of all expressions.</summary>
public abstract class Expression : SyntaxNodeBase
{
}

/// <summary>
/// A literal. <see cref="Value"/> is in the language's value format: BOOL bool, UDINT uint, REAL float,
/// TIME uint milliseconds, DT uint seconds since 2000-01-01; null when the text is not a valid literal.
/// An integer literal has the type <see cref="StType.AnyNumber"/> and fits UDINT, REAL, TIME and DT places.
/// </summary>
public sealed class LiteralExpression : Expression
{
    public string Text { get; internal set; } = string.Empty;

    public object? Value { get; internal set; }

    public StType Type { get; internal set; } = StType.AnyNumber;
}

/// <summary>A variable named by one identifier, <c>x</c>. Also the base of the forms that start with a variable name.</summary>
public class VariableExpression : Expression
{
    /// <summary>The identifier (for <c>a[i]</c> and <c>inst.member</c>, the name before the bracket or dot).</summary>
    public string Name { get; internal set; } = string.Empty;

    public TextSpan NameSpan { get; internal set; }
}

/// <summary><c>a[i]</c> or <c>a[i, j]</c>: an array element.</summary>
public sealed class ArrayElementExpression : VariableExpression
{
    public IReadOnlyList<Expression> Indexes { get; internal set; } = Array.Empty<Expression>();

    public override IEnumerable<ISyntaxNode> Children => Indexes;
}

/// <summary>An access <c>name.member</c>; <see cref="IdentifierNameBeforeDot"/> is <c>name</c>.</summary>
public interface IVariableAccessByDotExpression : ISyntaxNode
{
    string IdentifierNameBeforeDot { get; }
}

/// <summary><c>inst.member</c> read as a value.</summary>
public class IdentifierVariableAccessByDotExpression : Expression, IVariableAccessByDotExpression
{
    public string IdentifierNameBeforeDot { get; internal set; } = string.Empty;

    public TextSpan NameBeforeDotSpan { get; internal set; }

    public string MemberName { get; internal set; } = string.Empty;

    public TextSpan MemberSpan { get; internal set; }
}

/// <summary><c>inst.member[i]</c>: an element of an array member of a function block instance.</summary>
public sealed class IdentifierArrayVariableAccessByDotExpression : IdentifierVariableAccessByDotExpression
{
    public IReadOnlyList<Expression> Indexes { get; internal set; } = Array.Empty<Expression>();

    public override IEnumerable<ISyntaxNode> Children => Indexes;
}

/// <summary><c>inst.</c> with nothing after the dot yet, inside an expression (e.g. <c>x := inst.</c>).</summary>
public sealed class InvalidAccessByDotExpression : Expression
{
    public string Name { get; internal set; } = string.Empty;

    public TextSpan NameSpan { get; internal set; }
}

/// <summary>One argument of a call: positional (<see cref="Name"/> null), <c>name := value</c> or <c>name => variable</c>.</summary>
public sealed class CallArgument
{
    internal CallArgument(string? name, TextSpan nameSpan, bool isOutput, Expression value)
    {
        Name = name;
        NameSpan = nameSpan;
        IsOutput = isOutput;
        Value = value;
    }

    public string? Name { get; }

    public TextSpan NameSpan { get; }

    /// <summary>True for <c>name => variable</c>: the output is copied into the variable after the call.</summary>
    public bool IsOutput { get; }

    public Expression Value { get; }
}

/// <summary><c>f(a, b)</c> or <c>f(x := a)</c> used as a value.</summary>
public sealed class FunctionCallExpression : Expression
{
    public string Name { get; internal set; } = string.Empty;

    public TextSpan NameSpan { get; internal set; }

    public IReadOnlyList<CallArgument> Arguments { get; internal set; } = Array.Empty<CallArgument>();

    public override IEnumerable<ISyntaxNode> Children => Arguments.Select(argument => argument.Value);
}

public enum BinaryOperator
{
    Or,
    Xor,
    And,
    Equal,
    NotEqual,
    Less,
    LessOrEqual,
    Greater,
    GreaterOrEqual,
    Add,
    Subtract,
    Multiply,
    Divide,
    Modulo,
}

/// <summary><c>left op right</c>. Precedence, lowest first: OR; XOR; AND (&amp;); comparisons; + -; * / MOD.</summary>
public sealed class BinaryExpression : Expression
{
    public BinaryOperator Operator { get; internal set; }

    public Expression Left { get; internal set; } = null!;

    public Expression Right { get; internal set; } = null!;

    public override IEnumerable<ISyntaxNode> Children => new ISyntaxNode[] { Left, Right };
}

public enum UnaryOperator
{
    Negate,
    Not,
}

/// <summary><c>-x</c> or <c>NOT x</c>.</summary>
public sealed class UnaryExpression : Expression
{
    public UnaryOperator Operator { get; internal set; }

    public Expression Operand { get; internal set; } = null!;

    public override IEnumerable<ISyntaxNode> Children => new ISyntaxNode[] { Operand };
}

/// <summary><c>( inner )</c>.</summary>
public sealed class ParenthesizedExpression : Expression
{
    public Expression Inner { get; internal set; } = null!;

    public override IEnumerable<ISyntaxNode> Children => new ISyntaxNode[] { Inner };
}

/// <summary><c>[v1, v2, ...]</c>: the initial value of an array declaration.</summary>
public sealed class ArrayInitializerExpression : Expression
{
    public IReadOnlyList<Expression> Elements { get; internal set; } = Array.Empty<Expression>();

    public override IEnumerable<ISyntaxNode> Children => Elements;
}

/// <summary>A missing or unreadable expression; its span is where one was expected (it may be empty).</summary>
public sealed class InvalidExpression : Expression
{
}
