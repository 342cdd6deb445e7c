// Stand-in for the ST language library's simulator: runs the statements of ST units over variable cells.
using System.Globalization;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Domain.Simulation;
using StParser.Assignment;
using StParser.Expressions;
using StParser.Statements;
using StParser.Types;

namespace Jalmenex.STLanguage.Domain.Testing.Simulation;

/// <summary>
/// Runs one step of a unit. While it runs, values are bool, long (UDINT, TIME, DT and integer literals,
/// so that -1 stays -1 until it is stored) and float (REAL); a store converts them to the variable's
/// format (an integer wraps to UDINT, a REAL stored to UDINT loses its fraction). Each statement marks
/// its unit and line in the environment, so after a fault the environment tells where it happened.
/// </summary>
internal sealed class Interpreter
{
    public const int MaxLoopIterations = 100000;
    public const int MaxCallDepth = 64;

    private readonly SimulationEnvironment _environment;
    private readonly Func<string, SimulatedUnit?> _findUnitByName;
    private readonly Func<string, object?> _findConstant;
    private int _depth;

    private enum Flow
    {
        Normal,
        Exit,
        Continue,
        Return,
    }

    public Interpreter(SimulationEnvironment environment, Func<string, SimulatedUnit?> findUnitByName,
        Func<string, object?> findConstant)
    {
        _environment = environment;
        _findUnitByName = findUnitByName;
        _findConstant = findConstant;
    }

    /// <summary>One step of a function over the environment's variables of that function.</summary>
    public void RunFunction(SimulatedUnit unit)
    {
        var variables = _environment.LoadAllFunctionVariables()
            .Where(variable => string.Equals(variable.FullName.FunctionName, unit.Name, StringComparison.OrdinalIgnoreCase))
            .GroupBy(variable => variable.FullName.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => Cell.For(group.First()), StringComparer.OrdinalIgnoreCase);
        RunBody(CreateFrame(unit, 0, name => variables.GetValueOrDefault(name), _ => null));
    }

    /// <summary>One step of the FB instance <paramref name="instanceId"/> over the environment's variables.</summary>
    public void RunFunctionBlock(SimulatedUnit unit, int instanceId) => RunBody(CreateInstanceFrame(unit, instanceId, 0));

    private Frame CreateInstanceFrame(SimulatedUnit unit, int instanceId, int depth)
    {
        var variables = _environment.LoadFbInstanceVariables(instanceId)
            .GroupBy(variable => variable.Name.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
        return CreateFrame(unit, depth,
            name => variables.TryGetValue(name, out var variable) ? Cell.For(variable) : null,
            name => variables.TryGetValue(name, out var variable) && variable is SimulationFunctionBlockVariable { Value: uint id }
                ? (int)id
                : null);
    }

    /// <summary>
    /// The frame of a unit: each declared variable from <paramref name="environmentCell"/>, or a temporary
    /// one with its initial value; each FB instance from the environment's instance id, or a temporary one.
    /// A function's output is the variable named after it.
    /// </summary>
    private Frame CreateFrame(SimulatedUnit unit, int depth, Func<string, Cell?> environmentCell,
        Func<string, int?> environmentInstanceId)
    {
        if (depth > MaxCallDepth)
        {
            throw new SimulationException($"The function block {unit.Name} contains itself");
        }

        var frame = new Frame(unit);
        if (unit.Pou is FunctionStatement function)
        {
            var returnType = function.ReturnType?.Type ?? StType.Int;
            frame.Variables[unit.Name] = environmentCell(unit.Name) ?? Cell.Temporary(returnType, DefaultValue(returnType, null));
        }

        foreach (var declaration in unit.Pou.Declarations)
        {
            var type = declaration.Type ?? throw new SimulationException($"The variable {declaration.Name} has no type");
            if (type is FunctionBlockType functionBlockType)
            {
                var nestedUnit = FindUnit(functionBlockType.Name, wantFunctionBlock: true);
                frame.Instances[declaration.Name] = environmentInstanceId(declaration.Name) is { } id
                    ? CreateInstanceFrame(nestedUnit, id, depth + 1)
                    : CreateFrame(nestedUnit, depth + 1, _ => null, _ => null);
            }
            else
            {
                frame.Variables[declaration.Name] = environmentCell(declaration.Name)
                                                    ?? Cell.Temporary(type, DefaultValue(type, declaration.InitialValue));
            }
        }

        return frame;
    }

    /// <summary>The initial value of a temporary variable: the declared one, or zero of the type.</summary>
    private static object DefaultValue(StType type, Expression? initialValue) =>
        ConstantValues.DefaultValue(type, initialValue) ?? 0u;

    private SimulatedUnit FindUnit(string name, bool wantFunctionBlock)
    {
        var unit = _findUnitByName(name);
        if (unit is null || unit.Pou is FunctionBlockStatement != wantFunctionBlock)
        {
            throw new SimulationException(wantFunctionBlock
                ? $"The function block {name} is not known to the simulator"
                : $"The function {name} is not known to the simulator");
        }

        return unit;
    }

    private void RunBody(Frame frame)
    {
        if (++_depth > MaxCallDepth)
        {
            throw new SimulationException($"Calls are nested more than {MaxCallDepth} deep in {frame.Unit.Name}");
        }

        var caller = _environment.CurrentPosition;
        _environment.SetCurrentPosition(frame.Unit.SourceFileId, frame.Unit.Pou.Line);
        Run(frame.Unit.Pou.Body, frame);
        _environment.SetCurrentPosition(caller.SourceFileId, caller.Line);
        _depth--;
    }

    private void Mark(Frame frame, StParser.ISyntaxNode node) =>
        _environment.SetCurrentPosition(frame.Unit.SourceFileId, node.Line);

    private Flow Run(IReadOnlyList<Statement> statements, Frame frame)
    {
        foreach (var statement in statements)
        {
            var flow = Run(statement, frame);
            if (flow != Flow.Normal)
            {
                return flow;
            }
        }

        return Flow.Normal;
    }

    private Flow Run(Statement statement, Frame frame)
    {
        Mark(frame, statement);
        switch (statement)
        {
            case AssignmentStatement assignment:
                Assign(assignment.Target, Evaluate(assignment.Expression, frame), frame);
                return Flow.Normal;
            case IdentifierInvocationStatement invocation:
                if (frame.Instances.TryGetValue(invocation.Name, out var instance))
                {
                    CallInstance(instance, invocation.Arguments, frame);
                }
                else
                {
                    CallFunction(invocation.Name, invocation.Arguments, frame);
                }

                return Flow.Normal;
            case IfStatement ifStatement:
                foreach (var branch in ifStatement.Branches)
                {
                    Mark(frame, branch.Condition);
                    if (AsBool(Evaluate(branch.Condition, frame)))
                    {
                        return Run(branch.Statements, frame);
                    }
                }

                return ifStatement.ElseStatements is null ? Flow.Normal : Run(ifStatement.ElseStatements, frame);
            case CaseStatement caseStatement:
                return RunCase(caseStatement, frame);
            case ForStatement forStatement:
                return RunFor(forStatement, frame);
            case WhileStatement whileStatement:
                for (var pass = 0; ; pass++)
                {
                    Mark(frame, whileStatement);
                    if (!AsBool(Evaluate(whileStatement.Condition, frame))) return Flow.Normal;
                    CountPass(pass);
                    var flow = Run(whileStatement.Body, frame);
                    if (flow == Flow.Exit) return Flow.Normal;
                    if (flow == Flow.Return) return flow;
                }
            case RepeatStatement repeatStatement:
                for (var pass = 0; ; pass++)
                {
                    CountPass(pass);
                    var flow = Run(repeatStatement.Body, frame);
                    if (flow == Flow.Exit) return Flow.Normal;
                    if (flow == Flow.Return) return flow;
                    Mark(frame, repeatStatement.Condition);
                    if (AsBool(Evaluate(repeatStatement.Condition, frame))) return Flow.Normal;
                }
            case ExitStatement:
                return Flow.Exit;
            case ContinueStatement:
                return Flow.Continue;
            case ReturnStatement:
                return Flow.Return;
            default:
                throw new SimulationException($"The statement '{statement}' cannot be run");
        }
    }

    private Flow RunCase(CaseStatement caseStatement, Frame frame)
    {
        var selector = AsLong(Evaluate(caseStatement.Selector, frame));
        foreach (var branch in caseStatement.Branches)
        {
            foreach (var label in branch.Labels)
            {
                var from = AsLong(Evaluate(label.From, frame));
                var to = label.To is null ? from : AsLong(Evaluate(label.To, frame));
                if (selector >= from && selector <= to)
                {
                    return Run(branch.Statements, frame);
                }
            }
        }

        return caseStatement.ElseStatements is null ? Flow.Normal : Run(caseStatement.ElseStatements, frame);
    }

    /// <summary>The control value is counted apart from the variable, so a UDINT counting down to 0 ends.</summary>
    private Flow RunFor(ForStatement forStatement, Frame frame)
    {
        var value = AsLong(Evaluate(forStatement.From, frame));
        var to = AsLong(Evaluate(forStatement.To, frame));
        var step = forStatement.Step is null ? 1 : AsLong(Evaluate(forStatement.Step, frame));
        for (var pass = 0; ; pass++)
        {
            Mark(frame, forStatement);
            if (step >= 0 ? value > to : value < to) return Flow.Normal;
            CountPass(pass);
            Assign(forStatement.Variable, value, frame);
            var flow = Run(forStatement.Body, frame);
            if (flow == Flow.Exit) return Flow.Normal;
            if (flow == Flow.Return) return flow;
            value += step;
        }
    }

    private static void CountPass(int pass)
    {
        if (pass >= MaxLoopIterations)
        {
            throw new SimulationException($"The loop ran more than {MaxLoopIterations} times");
        }
    }

    private void CallInstance(Frame instance, IReadOnlyList<CallArgument> arguments, Frame caller)
    {
        var copyBack = BindArguments(instance, arguments, caller);
        RunBody(instance);
        foreach (var (target, member) in copyBack)
        {
            Assign(target, ReadWhole(instance.Variables[member]), caller);
        }
    }

    private object CallFunction(string name, IReadOnlyList<CallArgument> arguments, Frame caller)
    {
        var unit = FindUnit(name, wantFunctionBlock: false);
        var frame = CreateFrame(unit, _depth, _ => null, _ => null);
        var copyBack = BindArguments(frame, arguments, caller);
        RunBody(frame);
        foreach (var (target, member) in copyBack)
        {
            Assign(target, ReadWhole(frame.Variables[member]), caller);
        }

        return ReadWhole(frame.Variables[unit.Name]);
    }

    /// <summary>
    /// Writes the input arguments (positional ones to VAR_INPUT and VAR_IN_OUT in declaration order) and
    /// gives the variables to copy back after the call: <c>name => variable</c> and VAR_IN_OUT.
    /// </summary>
    private List<(VariableExpression Target, string Member)> BindArguments(Frame callee, IReadOnlyList<CallArgument> arguments,
        Frame caller)
    {
        var declarations = callee.Unit.Pou.Declarations.ToList();
        var inputs = declarations.Where(declaration => declaration.Section is DeclarationType.Input or DeclarationType.InOut).ToList();
        var copyBack = new List<(VariableExpression, string)>();
        var position = 0;
        foreach (var argument in arguments)
        {
            var member = argument.Name ?? (position < inputs.Count
                ? inputs[position++].Name
                : throw new SimulationException($"Too many arguments for {callee.Unit.Name}"));
            if (!callee.Variables.TryGetValue(member, out var cell))
            {
                throw new SimulationException($"{callee.Unit.Name} has no variable {member}");
            }

            var isInOut = declarations.Any(declaration => declaration.Section == DeclarationType.InOut &&
                                                          string.Equals(declaration.Name, member, StringComparison.OrdinalIgnoreCase));
            if (argument.IsOutput || isInOut)
            {
                copyBack.Add((argument.Value as VariableExpression
                              ?? throw new SimulationException($"The output {member} must go to a variable"), member));
            }

            if (!argument.IsOutput)
            {
                WriteWhole(cell, Evaluate(argument.Value, caller));
            }
        }

        return copyBack;
    }

    private void Assign(VariableExpression target, object value, Frame frame)
    {
        switch (target)
        {
            case ArrayElementExpression element:
            {
                var cell = FindCell(frame, element.Name);
                cell.WriteElement(Slot(cell, element.Name, element.Indexes, frame), value);
                break;
            }
            case FunctionBlockAccessAssignmentTarget access:
                WriteWhole(FindMember(frame, access.IdentifierNameBeforeDot, access.MemberName), value);
                break;
            default:
                WriteWhole(FindCell(frame, target.Name), value);
                break;
        }
    }

    private object Evaluate(Expression expression, Frame frame)
    {
        switch (expression)
        {
            case LiteralExpression literal:
                return ToRunning(literal.Value ?? throw new SimulationException($"'{literal.Text}' is not a valid value"));
            case ParenthesizedExpression parenthesized:
                return Evaluate(parenthesized.Inner, frame);
            case UnaryExpression unary:
                return Unary(unary.Operator, Evaluate(unary.Operand, frame));
            case BinaryExpression binary:
                return Binary(binary.Operator, Evaluate(binary.Left, frame), Evaluate(binary.Right, frame),
                    TypeOf(binary.Left, frame), TypeOf(binary.Right, frame));
            case FunctionCallExpression call:
                return CallFunction(call.Name, call.Arguments, frame);
            case IdentifierArrayVariableAccessByDotExpression memberElement:
            {
                var cell = FindMember(frame, memberElement.IdentifierNameBeforeDot, memberElement.MemberName);
                return ToRunning(cell.ReadElement(Slot(cell, memberElement.MemberName, memberElement.Indexes, frame)));
            }
            case IdentifierVariableAccessByDotExpression member:
                return ReadWhole(FindMember(frame, member.IdentifierNameBeforeDot, member.MemberName));
            case ArrayElementExpression element:
            {
                var cell = FindCell(frame, element.Name);
                return ToRunning(cell.ReadElement(Slot(cell, element.Name, element.Indexes, frame)));
            }
            case FunctionBlockAccessAssignmentTarget access:
                return ReadWhole(FindMember(frame, access.IdentifierNameBeforeDot, access.MemberName));
            case VariableExpression variable:
                if (frame.Variables.TryGetValue(variable.Name, out var variableCell))
                {
                    return ReadWhole(variableCell);
                }

                return ToRunning(_findConstant(variable.Name) ?? throw new SimulationException($"Unknown variable {variable.Name}"));
            default:
                throw new SimulationException($"The expression '{expression}' cannot be evaluated");
        }
    }

    /// <summary>The type of an expression's value, as far as the DT and TIME arithmetic needs it; null when unknown.</summary>
    private StType? TypeOf(Expression expression, Frame frame) => expression switch
    {
        LiteralExpression literal => literal.Type,
        ParenthesizedExpression parenthesized => TypeOf(parenthesized.Inner, frame),
        UnaryExpression unary => TypeOf(unary.Operand, frame),
        BinaryExpression binary => UnitChecker.ArithmeticResult(binary.Operator,
            TypeOf(binary.Left, frame) ?? StType.AnyNumber, TypeOf(binary.Right, frame) ?? StType.AnyNumber),
        FunctionCallExpression call => (FindUnit(call.Name, wantFunctionBlock: false).Pou as FunctionStatement)?.ReturnType?.Type,
        IdentifierArrayVariableAccessByDotExpression memberElement =>
            FindMember(frame, memberElement.IdentifierNameBeforeDot, memberElement.MemberName).ArrayType?.ElementType,
        IdentifierVariableAccessByDotExpression member => FindMember(frame, member.IdentifierNameBeforeDot, member.MemberName).Type,
        FunctionBlockAccessAssignmentTarget access => FindMember(frame, access.IdentifierNameBeforeDot, access.MemberName).Type,
        ArrayElementExpression element => FindCell(frame, element.Name).ArrayType?.ElementType,
        VariableExpression variable => frame.Variables.GetValueOrDefault(variable.Name)?.Type,
        _ => null
    };

    private static Cell FindCell(Frame frame, string name) =>
        frame.Variables.TryGetValue(name, out var cell) ? cell : throw new SimulationException($"Unknown variable {name}");

    private static Cell FindMember(Frame frame, string instanceName, string memberName)
    {
        if (!frame.Instances.TryGetValue(instanceName, out var instance))
        {
            throw new SimulationException($"{instanceName} is not a function block instance");
        }

        return instance.Variables.TryGetValue(memberName, out var cell)
            ? cell
            : throw new SimulationException($"{instance.Unit.Name} has no variable {memberName}");
    }

    /// <summary>The zero-based slot of an element; indexes count from each declared range's start (row-major).</summary>
    private int Slot(Cell cell, string name, IReadOnlyList<Expression> indexes, Frame frame)
    {
        var arrayType = cell.ArrayType ?? throw new SimulationException($"{name} is not an array");
        if (indexes.Count != arrayType.Ranges.Count)
        {
            throw new SimulationException($"{name} needs {arrayType.Ranges.Count} index(es), not {indexes.Count}");
        }

        long slot = 0;
        for (var i = 0; i < indexes.Count; i++)
        {
            var range = arrayType.Ranges[i];
            var index = AsLong(Evaluate(indexes[i], frame));
            if (index < range.Start || index > range.End)
            {
                throw new SimulationException($"The index {index} is out of the range {range.Start}..{range.End} of {name}");
            }

            slot = slot * (range.End - range.Start + 1) + (index - range.Start);
        }

        if (slot >= cell.Length)
        {
            throw new SimulationException($"The element {slot} of {name} is out of its {cell.Length} elements");
        }

        return (int)slot;
    }

    /// <summary>The value of a variable: a running scalar, or an object[] of stored elements for an array.</summary>
    private static object ReadWhole(Cell cell) =>
        cell.ArrayType is null
            ? ToRunning(cell.Read())
            : Enumerable.Range(0, cell.Length).Select(cell.ReadElement).ToArray();

    private static void WriteWhole(Cell cell, object value)
    {
        if (cell.ArrayType is null)
        {
            cell.Write(value);
            return;
        }

        var values = AsArray(value);
        for (var slot = 0; slot < Math.Min(values.Length, cell.Length); slot++)
        {
            cell.WriteElement(slot, values[slot]);
        }
    }

    private static object Unary(UnaryOperator op, object operand) => (op, operand) switch
    {
        (UnaryOperator.Not, bool b) => !b,
        (UnaryOperator.Not, _) => (long)~(uint)AsLong(operand),
        (UnaryOperator.Negate, float f) => -f,
        _ => -AsLong(operand)
    };

    private static object Binary(BinaryOperator op, object left, object right, StType? leftType, StType? rightType)
    {
        switch (op)
        {
            case BinaryOperator.And or BinaryOperator.Or or BinaryOperator.Xor when left is bool l && right is bool r:
                return op == BinaryOperator.And ? l && r : op == BinaryOperator.Or ? l || r : l ^ r;
            case BinaryOperator.And:
                return AsLong(left) & AsLong(right);
            case BinaryOperator.Or:
                return AsLong(left) | AsLong(right);
            case BinaryOperator.Xor:
                return AsLong(left) ^ AsLong(right);
            case BinaryOperator.Equal or BinaryOperator.NotEqual:
            {
                var equal = left is bool || right is bool
                    ? AsBool(left) == AsBool(right)
                    : Compare(left, right) == 0;
                return op == BinaryOperator.Equal ? equal : !equal;
            }
            case BinaryOperator.Less:
                return Compare(left, right) < 0;
            case BinaryOperator.LessOrEqual:
                return Compare(left, right) <= 0;
            case BinaryOperator.Greater:
                return Compare(left, right) > 0;
            case BinaryOperator.GreaterOrEqual:
                return Compare(left, right) >= 0;
        }

        if ((op is BinaryOperator.Divide or BinaryOperator.Modulo) && AsFloat(right) == 0)
        {
            throw new SimulationException("Division by zero");
        }

        if (left is float || right is float)
        {
            float l = AsFloat(left), r = AsFloat(right);
            return op switch
            {
                BinaryOperator.Add => l + r,
                BinaryOperator.Subtract => l - r,
                BinaryOperator.Multiply => l * r,
                BinaryOperator.Divide => l / r,
                _ => l % r
            };
        }

        long a = AsLong(left), b = AsLong(right);
        // DT counts seconds and TIME milliseconds: a TIME moves a DT by its whole seconds, and the
        // difference of two DTs is a TIME.
        if (op is BinaryOperator.Add or BinaryOperator.Subtract)
        {
            if (op == BinaryOperator.Subtract && leftType == StType.DateTimeSince2000 && rightType == StType.DateTimeSince2000) return unchecked((a - b) * 1000);
            if (leftType == StType.DateTimeSince2000 && rightType == StType.Time) b /= 1000;
            if (leftType == StType.Time && rightType == StType.DateTimeSince2000) a /= 1000;
        }

        return unchecked(op switch
        {
            BinaryOperator.Add => a + b,
            BinaryOperator.Subtract => a - b,
            BinaryOperator.Multiply => a * b,
            BinaryOperator.Divide => a / b,
            _ => a % b
        });
    }

    private static int Compare(object left, object right) =>
        left is float || right is float ? AsFloat(left).CompareTo(AsFloat(right)) : AsLong(left).CompareTo(AsLong(right));

    /// <summary>A stored value (bool, uint, float) as a running one (bool, long, float).</summary>
    private static object ToRunning(object value) => value switch
    {
        bool or float or long or object[] => value,
        uint u => (long)u,
        _ => Convert.ToInt64(value, CultureInfo.InvariantCulture)
    };

    private static bool AsBool(object value) => value switch
    {
        bool b => b,
        float f => f != 0,
        _ => AsLong(value) != 0
    };

    private static long AsLong(object value) => value switch
    {
        long l => l,
        uint u => u,
        bool b => b ? 1 : 0,
        float f => (long)f,
        object[] => throw new SimulationException("An array is used where a single value is expected"),
        _ => Convert.ToInt64(value, CultureInfo.InvariantCulture)
    };

    private static float AsFloat(object value) => value switch
    {
        float f => f,
        _ => AsLong(value)
    };

    private static object[] AsArray(object value) =>
        value as object[] ?? throw new SimulationException("A single value is used where an array is expected");
}
