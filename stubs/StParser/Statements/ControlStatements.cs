// Stand-in for the ST parser library: IF, CASE, FOR, WHILE and REPEAT.
using StParser.Expressions;

namespace StParser.Statements;

/// <summary>One condition and the statements it guards (the IF or an ELSIF branch).</summary>
public sealed class ConditionalBranch
{
    internal ConditionalBranch(Expression condition, IReadOnlyList<Statement> statements)
    {
        Condition = condition;
        Statements = statements;
    }

    public Expression Condition { get; }

    public IReadOnlyList<Statement> Statements { get; }
}

/// <summary>IF c THEN ... ELSIF c THEN ... ELSE ... END_IF.</summary>
public sealed class IfStatement : Statement
{
    /// <summary>The IF branch first, then each ELSIF.</summary>
    public IReadOnlyList<ConditionalBranch> Branches { get; internal set; } = Array.Empty<ConditionalBranch>();

    /// <summary>The ELSE statements, or null without ELSE.</summary>
    public IReadOnlyList<Statement>? ElseStatements { get; internal set; }

    public override IEnumerable<ISyntaxNode> Children =>
        Branches.SelectMany(branch => new ISyntaxNode[] { branch.Condition }.Concat(branch.Statements))
            .Concat(ElseStatements ?? Array.Empty<Statement>());
}

/// <summary>One case label: a value, or a range <c>a..b</c> when <see cref="To"/> is set.</summary>
public sealed class CaseLabel
{
    internal CaseLabel(Expression from, Expression? to)
    {
        From = from;
        To = to;
    }

    public Expression From { get; }

    public Expression? To { get; }
}

/// <summary>One branch of a CASE: <c>1, 3..5: statements</c>.</summary>
public sealed class CaseBranch
{
    internal CaseBranch(IReadOnlyList<CaseLabel> labels, IReadOnlyList<Statement> statements)
    {
        Labels = labels;
        Statements = statements;
    }

    public IReadOnlyList<CaseLabel> Labels { get; }

    public IReadOnlyList<Statement> Statements { get; }
}

/// <summary>CASE selector OF branches [ELSE ...] END_CASE.</summary>
public sealed class CaseStatement : Statement
{
    public Expression Selector { get; internal set; } = null!;

    public IReadOnlyList<CaseBranch> Branches { get; internal set; } = Array.Empty<CaseBranch>();

    public IReadOnlyList<Statement>? ElseStatements { get; internal set; }

    public override IEnumerable<ISyntaxNode> Children =>
        new ISyntaxNode[] { Selector }
            .Concat(Branches.SelectMany(branch =>
                branch.Labels.SelectMany(label => label.To is null ? new ISyntaxNode[] { label.From } : new ISyntaxNode[] { label.From, label.To })
                    .Concat(branch.Statements)))
            .Concat(ElseStatements ?? Array.Empty<Statement>());
}

/// <summary>FOR v := from TO to [BY step] DO ... END_FOR.</summary>
public sealed class ForStatement : Statement
{
    /// <summary>The control variable.</summary>
    public VariableExpression Variable { get; internal set; } = null!;

    public Expression From { get; internal set; } = null!;

    public Expression To { get; internal set; } = null!;

    public Expression? Step { get; internal set; }

    public IReadOnlyList<Statement> Body { get; internal set; } = Array.Empty<Statement>();

    public override IEnumerable<ISyntaxNode> Children =>
        new ISyntaxNode[] { Variable, From, To }.Concat(Step is null ? Array.Empty<ISyntaxNode>() : new ISyntaxNode[] { Step })
            .Concat(Body);
}

/// <summary>WHILE condition DO ... END_WHILE.</summary>
public sealed class WhileStatement : Statement
{
    public Expression Condition { get; internal set; } = null!;

    public IReadOnlyList<Statement> Body { get; internal set; } = Array.Empty<Statement>();

    public override IEnumerable<ISyntaxNode> Children => new ISyntaxNode[] { Condition }.Concat(Body);
}

/// <summary>REPEAT ... UNTIL condition END_REPEAT.</summary>
public sealed class RepeatStatement : Statement
{
    public IReadOnlyList<Statement> Body { get; internal set; } = Array.Empty<Statement>();

    public Expression Condition { get; internal set; } = null!;

    public override IEnumerable<ISyntaxNode> Children => Body.Cast<ISyntaxNode>().Append(Condition);
}
