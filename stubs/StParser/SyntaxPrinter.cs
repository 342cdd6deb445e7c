// Stand-in for the ST parser library: prints syntax nodes back as ST text in one normalized form.
using System.Globalization;
using StParser.Assignment;
using StParser.Expressions;
using StParser.Parsers;
using StParser.Statements;

namespace StParser;

/// <summary>
/// Prints statements and expressions back as ST: keywords upper case, names as declared in the text,
/// one space around binary operators, literals in their canonical form (TRUE, 5, 2.5, T#1s500ms,
/// DT#2000-01-02-1:01:01), two spaces of indentation per nesting level, one line per list item.
/// </summary>
public static class SyntaxPrinter
{
    private const string Indent = "  ";

    /// <summary>The statements of <paramref name="statements"/>, one printed line per item.</summary>
    public static IReadOnlyList<string> PrintStatements(IEnumerable<Statement> statements)
    {
        var lines = new List<string>();
        foreach (var statement in statements)
        {
            Print(statement, 0, lines);
        }

        return lines;
    }

    public static string PrintNode(SyntaxNodeBase node) => node switch
    {
        Expression expression => PrintExpression(expression),
        Statement statement => string.Join(Environment.NewLine, PrintStatements(new[] { statement })),
        _ => node.GetType().Name
    };

    private static void Print(Statement statement, int depth, List<string> lines)
    {
        var pad = string.Concat(Enumerable.Repeat(Indent, depth));
        void Line(string text) => lines.Add(pad + text);
        void Block(IEnumerable<Statement> body)
        {
            foreach (var inner in body) Print(inner, depth + 1, lines);
        }

        switch (statement)
        {
            case AssignmentStatement assignment:
                Line($"{PrintExpression(assignment.Target)} := {PrintExpression(assignment.Expression)};");
                break;
            case IdentifierInvocationStatement invocation:
                Line($"{invocation.Name}({PrintArguments(invocation.Arguments)});");
                break;
            case IfStatement ifStatement:
                for (var i = 0; i < ifStatement.Branches.Count; i++)
                {
                    Line($"{(i == 0 ? "IF" : "ELSIF")} {PrintExpression(ifStatement.Branches[i].Condition)} THEN");
                    Block(ifStatement.Branches[i].Statements);
                }

                if (ifStatement.ElseStatements is not null)
                {
                    Line("ELSE");
                    Block(ifStatement.ElseStatements);
                }

                Line("END_IF;");
                break;
            case CaseStatement caseStatement:
                Line($"CASE {PrintExpression(caseStatement.Selector)} OF");
                foreach (var branch in caseStatement.Branches)
                {
                    var labels = string.Join(", ", branch.Labels.Select(label =>
                        label.To is null ? PrintExpression(label.From) : $"{PrintExpression(label.From)}..{PrintExpression(label.To)}"));
                    lines.Add(pad + Indent + labels + ":");
                    foreach (var inner in branch.Statements) Print(inner, depth + 2, lines);
                }

                if (caseStatement.ElseStatements is not null)
                {
                    Line("ELSE");
                    Block(caseStatement.ElseStatements);
                }

                Line("END_CASE;");
                break;
            case ForStatement forStatement:
                Line($"FOR {PrintExpression(forStatement.Variable)} := {PrintExpression(forStatement.From)} TO {PrintExpression(forStatement.To)}"
                     + (forStatement.Step is null ? string.Empty : $" BY {PrintExpression(forStatement.Step)}") + " DO");
                Block(forStatement.Body);
                Line("END_FOR;");
                break;
            case WhileStatement whileStatement:
                Line($"WHILE {PrintExpression(whileStatement.Condition)} DO");
                Block(whileStatement.Body);
                Line("END_WHILE;");
                break;
            case RepeatStatement repeatStatement:
                Line("REPEAT");
                Block(repeatStatement.Body);
                Line($"UNTIL {PrintExpression(repeatStatement.Condition)}");
                Line("END_REPEAT;");
                break;
            case ExitStatement:
                Line("EXIT;");
                break;
            case ContinueStatement:
                Line("CONTINUE;");
                break;
            case ReturnStatement:
                Line("RETURN;");
                break;
            case InvalidAssignmentByDotStatement invalidByDot:
                Line($"{invalidByDot.Name}.{invalidByDot.MemberName}");
                break;
            case InvalidStatement invalid:
                Line(invalid.Expression is null ? "?" : PrintExpression(invalid.Expression));
                break;
            default:
                Line(statement.GetType().Name);
                break;
        }
    }

    public static string PrintExpression(Expression expression) => expression switch
    {
        LiteralExpression literal => PrintLiteral(literal),
        FunctionBlockAccessAssignmentTarget target => $"{target.Name}.{target.MemberName}",
        ArrayElementExpression element => $"{element.Name}[{string.Join(", ", element.Indexes.Select(PrintExpression))}]",
        VariableExpression variable => variable.Name,
        IdentifierArrayVariableAccessByDotExpression memberElement =>
            $"{memberElement.IdentifierNameBeforeDot}.{memberElement.MemberName}[{string.Join(", ", memberElement.Indexes.Select(PrintExpression))}]",
        IdentifierVariableAccessByDotExpression member => $"{member.IdentifierNameBeforeDot}.{member.MemberName}",
        InvalidAccessByDotExpression invalidAccess => invalidAccess.Name + ".",
        FunctionCallExpression call => $"{call.Name}({PrintArguments(call.Arguments)})",
        BinaryExpression binary => $"{PrintExpression(binary.Left)} {PrintOperator(binary.Operator)} {PrintExpression(binary.Right)}",
        UnaryExpression unary => unary.Operator == UnaryOperator.Not ? $"NOT {PrintExpression(unary.Operand)}" : $"-{PrintExpression(unary.Operand)}",
        ParenthesizedExpression parenthesized => $"({PrintExpression(parenthesized.Inner)})",
        ArrayInitializerExpression initializer => $"[{string.Join(", ", initializer.Elements.Select(PrintExpression))}]",
        _ => "?"
    };

    private static string PrintArguments(IEnumerable<CallArgument> arguments) =>
        string.Join(", ", arguments.Select(argument => argument.Name is null
            ? PrintExpression(argument.Value)
            : $"{argument.Name} {(argument.IsOutput ? "=>" : ":=")} {PrintExpression(argument.Value)}"));

    private static string PrintLiteral(LiteralExpression literal) => literal.Value switch
    {
        bool value => value ? "TRUE" : "FALSE",
        float value => LiteralParser.FormatReal(value),
        uint value when literal.Type == Types.StType.Time => LiteralParser.FormatTime(value),
        uint value when literal.Type == Types.StType.DateTimeSince2000 => LiteralParser.FormatDateTime(value),
        uint value => value.ToString(CultureInfo.InvariantCulture),
        _ => literal.Text
    };

    public static string PrintOperator(BinaryOperator @operator) => @operator switch
    {
        BinaryOperator.Or => "OR",
        BinaryOperator.Xor => "XOR",
        BinaryOperator.And => "AND",
        BinaryOperator.Equal => "=",
        BinaryOperator.NotEqual => "<>",
        BinaryOperator.Less => "<",
        BinaryOperator.LessOrEqual => "<=",
        BinaryOperator.Greater => ">",
        BinaryOperator.GreaterOrEqual => ">=",
        BinaryOperator.Add => "+",
        BinaryOperator.Subtract => "-",
        BinaryOperator.Multiply => "*",
        BinaryOperator.Divide => "/",
        _ => "MOD"
    };
}
