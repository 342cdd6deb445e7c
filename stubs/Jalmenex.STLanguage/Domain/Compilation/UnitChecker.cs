// Stand-in for the ST language library: the checker that finds the errors of one unit and records its symbols.
using Jalmenex.STLanguage.Domain.Analyzers;
using Jalmenex.STLanguage.Domain.SyntaxTree;
using Jalmenex.STLanguage.Domain.SyntaxTree.Symbols;
using StParser;
using StParser.Assignment;
using StParser.Expressions;
using StParser.Statements;
using StParser.Types;

namespace Jalmenex.STLanguage.Domain.Compilation;

internal sealed record CheckResult(IReadOnlyList<ProgramError> Errors, IReadOnlyList<Symbol> Symbols,
    IReadOnlyList<string> InvokedUnitNames);

/// <summary>
/// Checks one unit against the others: syntax errors, the header, the declarations and the documentation,
/// undeclared names, unknown functions and function blocks, kinds and types of values (BOOL against numbers,
/// arrays, instances), EXIT outside loops, duplicate unit names and units that use each other in a cycle.
/// Numbers (UDINT, REAL, TIME, DT) mix freely. One error per place.
/// </summary>
internal sealed class UnitChecker
{
    private static readonly string[] FunctionTags = { "Author", "Description", "GroupName", "OutputDescription", "Password" };
    private static readonly string[] FunctionBlockTags = { "Author", "Description", "GroupName", "Password" };
    private static readonly string[] VariableTags = { "Description" };

    private readonly CompilationUnit _unit;
    private readonly ParseResult? _parse;
    private readonly IReadOnlyList<CompilationUnit> _all;
    private readonly List<ProgramError> _errors = new();
    private readonly List<Symbol> _symbols = new();
    private readonly List<string> _invoked = new();
    private int _loopDepth;

    public UnitChecker(CompilationUnit unit, ParseResult? parse, IReadOnlyList<CompilationUnit> all)
    {
        _unit = unit;
        _parse = parse;
        _all = all;
    }

    private string FileId => _unit.SourceFileId;

    private bool IsFunction => _unit.Type == UnitType.Function;

    public CheckResult Run()
    {
        if (_parse is not null)
        {
            _errors.AddRange(_parse.Errors);
        }

        var pou = _parse?.Unit;
        if (pou is null)
        {
            if (_errors.Count == 0)
            {
                Error(new TextSpan(0, 0, 1, 1), IsFunction ? "The text holds no function: write FUNCTION name : type ... END_FUNCTION"
                    : "The text holds no function block: write FUNCTION_BLOCK name ... END_FUNCTION_BLOCK");
            }
        }
        else
        {
            CheckHeader(pou);
            CheckDeclarations(pou);
            CheckStatements(pou.Body);
            CheckCycles();
        }

        var errors = _errors.GroupBy(error => error.Offset).Select(group => group.First()).OrderBy(error => error.Offset).ToList();
        return new CheckResult(errors, _symbols.OrderBy(symbol => symbol.Offset).ToList(),
            _invoked.Distinct(StringComparer.OrdinalIgnoreCase).ToList());
    }

    private void Error(TextSpan span, string message) =>
        _errors.Add(new ProgramError(span.Offset, span.Line, span.Column, span.Length, message, FileId));

    private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private CompilationUnit? FindFunctionUnit(string name) =>
        _all.FirstOrDefault(unit => unit.Function is not null && Same(unit.Function.Name, name));

    private CompilationUnit? FindFunctionBlockUnit(string name) =>
        _all.FirstOrDefault(unit => unit.FunctionBlock is not null && Same(unit.FunctionBlock.Name, name));

    // ---------------------------------------------------------------- header and declarations

    private void CheckHeader(PouStatement pou)
    {
        var kindMatches = pou is FunctionStatement ? _unit.Type == UnitType.Function : _unit.Type == UnitType.FunctionBlock;
        if (!kindMatches)
        {
            Error(pou.KeywordSpan, IsFunction
                ? "This unit is a function: write FUNCTION name : type ... END_FUNCTION"
                : "This unit is a function block: write FUNCTION_BLOCK name ... END_FUNCTION_BLOCK");
        }

        if (pou.HasName)
        {
            _symbols.Add(pou is FunctionStatement
                ? new FunctionDeclarationSymbol(pou.Name, pou.NameSpan, FileId)
                : new FunctionBlockDeclarationSymbol(pou.Name, pou.NameSpan, FileId));
            if (!AnalizerHelper.IsIdentifierValid(pou.Name))
            {
                Error(pou.NameSpan, $"'{pou.Name}' is not a valid name");
            }
            else if (_all.Any(other => other != _unit && other.Pou is { HasName: true } && Same(other.Name, pou.Name)))
            {
                Error(pou.NameSpan, $"A unit named '{pou.Name}' already exists");
            }
        }

        if (pou is FunctionStatement { ReturnType: { } returnType })
        {
            if (returnType.Type is FunctionBlockType blockType)
            {
                Error(returnType.NameSpan, FindFunctionBlockUnit(blockType.Name) is null
                    ? $"Unknown type '{blockType.Name}'"
                    : "A function cannot return a function block instance");
            }
            else
            {
                CheckWrittenType(returnType);
            }
        }

        CheckDocumentation(pou.Documentation, pou is FunctionStatement ? FunctionTags : FunctionBlockTags);
    }

    private void CheckWrittenType(TypeSyntax type)
    {
        if (type.Type is not ArrayType arrayType)
        {
            return;
        }

        if (arrayType.ElementType is FunctionBlockType element)
        {
            Error(type.NameSpan, FindFunctionBlockUnit(element.Name) is null
                ? $"Unknown type '{element.Name}'"
                : "Arrays of function block instances are not supported");
        }

        foreach (var range in arrayType.Ranges.Where(range => range.Start > range.End))
        {
            Error(type.Span, $"The array range {range.Start}..{range.End} is empty");
        }

        if (ConstantValues.ElementCount(arrayType) > ConstantValues.MaxArrayElements)
        {
            Error(type.Span, $"The array is too large (at most {ConstantValues.MaxArrayElements} elements)");
        }
    }

    private void CheckDocumentation(IReadOnlyList<DocumentationLineStatement> lines, IReadOnlyCollection<string> allowedTags)
    {
        foreach (var invalid in lines.Select(line => line.Invalid).OfType<InvalidDocumentationStatement>())
        {
            Error(invalid.Span, $"Unreadable documentation '{invalid.Text.Trim()}': write tags as <Name>text</Name>");
        }

        var tags = DocumentationTags.Read(lines);
        foreach (var problem in tags.Problems)
        {
            Error(problem.Span, problem.Message);
        }

        foreach (var tag in tags.Tags.Where(tag => !allowedTags.Contains(tag.Name, StringComparer.OrdinalIgnoreCase)))
        {
            Error(tag.Span, $"Unknown documentation tag <{tag.Name}>; use {string.Join(", ", allowedTags.Select(name => $"<{name}>"))}");
        }
    }

    private void CheckDeclarations(PouStatement pou)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var variable in _unit.Variables)
        {
            var declaration = variable.Declaration;
            _symbols.Add(new VariableDeclarationSymbol(declaration.Name, declaration.NameSpan, FileId));
            if (!AnalizerHelper.IsIdentifierValid(declaration.Name))
            {
                Error(declaration.NameSpan, $"'{declaration.Name}' is not a valid variable name");
            }
            else if (!seen.Add(declaration.Name))
            {
                Error(declaration.NameSpan, $"'{declaration.Name}' is declared twice");
            }
            else if (Same(declaration.Name, _unit.Name))
            {
                Error(declaration.NameSpan, IsFunction
                    ? $"'{declaration.Name}' is the name of the function (its result); choose another name"
                    : $"'{declaration.Name}' is the name of the function block; choose another name");
            }

            if (IsFunction && variable.Scope == VariableScope.Output)
            {
                Error(declaration.NameSpan, "A function has no VAR_OUTPUT: its result is assigned to its name");
            }
            else if (!IsFunction && variable.Scope == VariableScope.InOut)
            {
                Error(declaration.NameSpan, "VAR_IN_OUT is not supported in a function block");
            }

            if (declaration.TypeSyntax is { } typeSyntax)
            {
                if (typeSyntax.Type is FunctionBlockType blockType)
                {
                    CheckInstanceDeclaration(variable, blockType, typeSyntax);
                }
                else
                {
                    CheckWrittenType(typeSyntax);
                    if (declaration.InitialValue is { } initialValue
                        && !ConstantValues.TryEvaluate(initialValue, typeSyntax.Type, out _, out var error) && error is not null)
                    {
                        Error(initialValue.Span, error);
                    }
                }
            }

            CheckDocumentation(declaration.Documentation, VariableTags);
        }

        foreach (var section in pou.VariableSections)
        {
            CheckDocumentation(section.LooseDocumentation, VariableTags);
        }
    }

    private void CheckInstanceDeclaration(Variable variable, FunctionBlockType blockType, TypeSyntax typeSyntax)
    {
        var declaration = variable.Declaration;
        _symbols.Add(new FunctionBlockInstanceDeclarationSymbol(blockType.Name, typeSyntax.NameSpan, FileId));
        var target = FindFunctionBlockUnit(blockType.Name);
        if (target is null)
        {
            Error(typeSyntax.NameSpan, FindFunctionUnit(blockType.Name) is null
                ? $"Unknown type '{blockType.Name}'"
                : $"'{blockType.Name}' is a function, not a type");
        }
        else
        {
            if (target == _unit)
            {
                Error(typeSyntax.NameSpan, "A function block cannot contain an instance of itself");
            }
            else
            {
                _invoked.Add(target.Name);
            }

            if (IsFunction)
            {
                Error(typeSyntax.NameSpan, "A function cannot hold function block instances; use a function block");
            }
            else if (variable.Scope != VariableScope.Local)
            {
                Error(typeSyntax.NameSpan, "A function block instance must be declared in a VAR section");
            }
        }

        if (declaration.InitialValue is not null)
        {
            Error(declaration.InitialValue.Span, "A function block instance has no initial value");
        }
    }

    private void CheckCycles()
    {
        foreach (var name in _invoked.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            var start = _all.FirstOrDefault(unit => Same(unit.Name, name) && unit != _unit);
            if (start is null || !Reaches(start))
            {
                continue;
            }

            var place = _symbols.FirstOrDefault(symbol =>
                symbol is FunctionInvocationSymbol or FunctionBlockInstanceDeclarationSymbol && Same(symbol.Name, name));
            if (place is not null)
            {
                Error(place.Span, $"'{name}' uses '{_unit.Name}' in turn; units cannot use each other in a cycle");
            }
        }
    }

    /// <summary>True when <paramref name="start"/> leads back to the checked unit through the units' invocations.</summary>
    private bool Reaches(CompilationUnit start)
    {
        var visited = new HashSet<CompilationUnit>();
        var queue = new Queue<CompilationUnit>(new[] { start });
        while (queue.Count > 0)
        {
            var unit = queue.Dequeue();
            if (!visited.Add(unit))
            {
                continue;
            }

            foreach (var name in unit.InvokedUnitNames)
            {
                if (Same(name, _unit.Name))
                {
                    return true;
                }

                foreach (var next in _all.Where(other => Same(other.Name, name) && other != _unit))
                {
                    queue.Enqueue(next);
                }
            }
        }

        return false;
    }

    // ---------------------------------------------------------------- statements

    private void CheckStatements(IEnumerable<Statement> statements)
    {
        foreach (var statement in statements)
        {
            CheckStatement(statement);
        }
    }

    private void CheckLoopBody(IEnumerable<Statement> statements)
    {
        _loopDepth++;
        CheckStatements(statements);
        _loopDepth--;
    }

    private void CheckStatement(Statement statement)
    {
        switch (statement)
        {
            case AssignmentStatement assignment:
            {
                var target = CheckTarget(assignment.Target);
                var value = CheckExpression(assignment.Expression);
                CheckAssignable(target, value, assignment.Expression.Span);
                break;
            }
            case IdentifierInvocationStatement invocation:
                CheckInvocationStatement(invocation);
                break;
            case IfStatement ifStatement:
                foreach (var branch in ifStatement.Branches)
                {
                    CheckCondition(branch.Condition, "IF");
                    CheckStatements(branch.Statements);
                }

                CheckStatements(ifStatement.ElseStatements ?? Array.Empty<Statement>());
                break;
            case CaseStatement caseStatement:
            {
                var selector = CheckExpression(caseStatement.Selector);
                if (selector is not null && !IsInteger(selector))
                {
                    Error(caseStatement.Selector.Span, $"The CASE selector must be UDINT, not {Describe(selector)}");
                }

                foreach (var branch in caseStatement.Branches)
                {
                    foreach (var label in branch.Labels)
                    {
                        CheckCaseLabel(label.From);
                        if (label.To is not null) CheckCaseLabel(label.To);
                    }

                    CheckStatements(branch.Statements);
                }

                CheckStatements(caseStatement.ElseStatements ?? Array.Empty<Statement>());
                break;
            }
            case ForStatement forStatement:
            {
                var variable = forStatement.Variable;
                if (variable.Name.Length > 0)
                {
                    var declared = _unit.GetVariable(variable.Name);
                    if (declared is null)
                    {
                        Error(variable.NameSpan, $"Undeclared variable '{variable.Name}'");
                    }
                    else
                    {
                        _symbols.Add(new VariableUsageSymbol(variable.Name, variable.NameSpan, FileId));
                        if (declared.Type != StType.Int && declared.Type != ConstantValues.UnknownType)
                        {
                            Error(variable.NameSpan, "The FOR variable must be a UDINT variable");
                        }
                    }
                }

                CheckNumber(forStatement.From, "The start of FOR");
                CheckNumber(forStatement.To, "The end of FOR");
                if (forStatement.Step is not null) CheckNumber(forStatement.Step, "The step of FOR");
                CheckLoopBody(forStatement.Body);
                break;
            }
            case WhileStatement whileStatement:
                CheckCondition(whileStatement.Condition, "WHILE");
                CheckLoopBody(whileStatement.Body);
                break;
            case RepeatStatement repeatStatement:
                CheckLoopBody(repeatStatement.Body);
                CheckCondition(repeatStatement.Condition, "UNTIL");
                break;
            case ExitStatement or ContinueStatement when _loopDepth == 0:
                Error(statement.Span, $"{(statement is ExitStatement ? "EXIT" : "CONTINUE")} is only allowed in FOR, WHILE or REPEAT");
                break;
            case InvalidAssignmentByDotStatement invalid:
            {
                var template = ResolveInstance(invalid.Name, invalid.NameSpan, quiet: true);
                if (template?.GetVariable(invalid.MemberName) is { Scope: VariableScope.Input or VariableScope.Output })
                {
                    _symbols.Add(new MemberUsageSymbol(invalid.MemberName, invalid.MemberSpan, FileId, template.Name));
                }

                break;
            }
            case InvalidStatement { Expression: { } expression }:
                CheckExpression(expression);
                break;
        }
    }

    private void CheckCaseLabel(Expression label)
    {
        if (!ConstantValues.TryEvaluate(label, StType.Int, out _, out _))
        {
            Error(label.Span, "A case label must be a UDINT constant");
        }
    }

    private void CheckCondition(Expression condition, string keyword)
    {
        var type = CheckExpression(condition);
        if (type is not null && type != StType.Bool)
        {
            Error(condition.Span, $"The {keyword} condition must be BOOL, not {Describe(type)}");
        }
    }

    private void CheckNumber(Expression expression, string what)
    {
        var type = CheckExpression(expression);
        if (type is not null && !IsNumeric(type))
        {
            Error(expression.Span, $"{what} must be a number, not {Describe(type)}");
        }
    }

    private void CheckInvocationStatement(IdentifierInvocationStatement invocation)
    {
        var variable = _unit.GetVariable(invocation.Name);
        if (variable is null)
        {
            CheckCall(invocation.Name, invocation.NameSpan, invocation.Arguments);
            return;
        }

        _symbols.Add(new VariableUsageSymbol(invocation.Name, invocation.NameSpan, FileId));
        if (variable.Type is not FunctionBlockType blockType)
        {
            Error(invocation.NameSpan, $"'{invocation.Name}' is a variable, not a function block instance or a function");
            foreach (var argument in invocation.Arguments) CheckExpression(argument.Value);
            return;
        }

        var template = FindFunctionBlockUnit(blockType.Name)?.FunctionBlock;
        foreach (var argument in invocation.Arguments)
        {
            if (argument.Name is null)
            {
                Error(argument.Value.Span, $"Function block inputs are passed by name: {invocation.Name}(input := value)");
                CheckExpression(argument.Value);
                continue;
            }

            var member = template?.GetVariable(argument.Name);
            if (argument.IsOutput)
            {
                var target = argument.Value is VariableExpression targetVariable ? CheckTarget(targetVariable) : null;
                if (argument.Value is not VariableExpression)
                {
                    CheckExpression(argument.Value);
                    Error(argument.Value.Span, "An output is copied into a variable: output => variable");
                }

                if (template is null) continue;
                if (member is not { Scope: VariableScope.Output })
                {
                    Error(argument.NameSpan, $"'{template.Name}' has no output '{argument.Name}'");
                    continue;
                }

                _symbols.Add(new MemberUsageSymbol(argument.Name, argument.NameSpan, FileId, template.Name));
                CheckAssignable(target, member.Type, argument.Value.Span);
            }
            else
            {
                var value = CheckExpression(argument.Value);
                if (template is null) continue;
                if (member is not { Scope: VariableScope.Input })
                {
                    Error(argument.NameSpan, $"'{template.Name}' has no input '{argument.Name}'");
                    continue;
                }

                _symbols.Add(new MemberUsageSymbol(argument.Name, argument.NameSpan, FileId, template.Name));
                CheckAssignable(member.Type, value, argument.Value.Span);
            }
        }
    }

    // ---------------------------------------------------------------- expressions

    /// <summary>The type of an assignment target, or null when unknown (an error is reported where needed).</summary>
    private StType? CheckTarget(VariableExpression target)
    {
        switch (target)
        {
            case FunctionBlockAccessAssignmentTarget member:
            {
                var template = ResolveInstance(member.Name, member.NameSpan, quiet: false);
                if (template is null) return null;
                var variable = template.GetVariable(member.MemberName);
                if (variable is not { Scope: VariableScope.Input or VariableScope.Output })
                {
                    Error(member.MemberSpan, $"'{template.Name}' has no input '{member.MemberName}'");
                    return null;
                }

                _symbols.Add(new MemberUsageSymbol(member.MemberName, member.MemberSpan, FileId, template.Name));
                if (variable.Scope == VariableScope.Output)
                {
                    Error(member.MemberSpan, $"'{member.MemberName}' is an output of '{template.Name}'; it can only be read");
                    return null;
                }

                return Known(variable.Type);
            }
            case ArrayElementExpression element:
                return CheckArrayElement(element);
        }

        if (IsFunction && Same(target.Name, _unit.Name))
        {
            _symbols.Add(new FunctionResultSymbol(target.Name, target.NameSpan, FileId));
            return _unit.Function is null ? null : Known(_unit.Function.Type);
        }

        var declared = _unit.GetVariable(target.Name);
        if (declared is not null)
        {
            _symbols.Add(new VariableUsageSymbol(target.Name, target.NameSpan, FileId));
            if (declared is VariableAsFunctionBlockInstance)
            {
                Error(target.NameSpan, $"'{target.Name}' is a function block instance; it cannot be assigned");
                return null;
            }

            return Known(declared.Type);
        }

        Error(target.NameSpan, SystemConstants.Find(target.Name) is not null
            ? $"'{target.Name}' is a constant; it cannot be assigned"
            : $"Undeclared variable '{target.Name}'");
        return null;
    }

    /// <summary>The template of the instance named <paramref name="name"/>, or null (reported unless <paramref name="quiet"/>).</summary>
    private FunctionBlockTemplate? ResolveInstance(string name, TextSpan span, bool quiet)
    {
        var variable = _unit.GetVariable(name);
        if (variable is null)
        {
            if (!quiet && name.Length > 0) Error(span, $"Undeclared variable '{name}'");
            return null;
        }

        _symbols.Add(new VariableUsageSymbol(name, span, FileId));
        if (variable.Type is not FunctionBlockType blockType)
        {
            if (!quiet) Error(span, $"'{name}' is not a function block instance");
            return null;
        }

        return FindFunctionBlockUnit(blockType.Name)?.FunctionBlock;
    }

    private StType? CheckExpression(Expression expression)
    {
        switch (expression)
        {
            case LiteralExpression literal:
                return literal.Value is null ? null : literal.Type;
            case ParenthesizedExpression parenthesized:
                return CheckExpression(parenthesized.Inner);
            case ArrayElementExpression element:
                return CheckArrayElement(element);
            case FunctionBlockAccessAssignmentTarget target:
                return CheckTarget(target);
            case VariableExpression variable:
                return CheckVariableValue(variable);
            case IdentifierVariableAccessByDotExpression member:
            {
                var indexes = member is IdentifierArrayVariableAccessByDotExpression withIndexes ? withIndexes.Indexes : null;
                var template = ResolveInstance(member.IdentifierNameBeforeDot, member.NameBeforeDotSpan, quiet: false);
                if (template is null)
                {
                    foreach (var index in indexes ?? Array.Empty<Expression>()) CheckExpression(index);
                    return null;
                }

                var variable = template.GetVariable(member.MemberName);
                if (variable is not { Scope: VariableScope.Input or VariableScope.Output })
                {
                    Error(member.MemberSpan, $"'{template.Name}' has no input or output '{member.MemberName}'");
                    return null;
                }

                _symbols.Add(new MemberUsageSymbol(member.MemberName, member.MemberSpan, FileId, template.Name));
                return indexes is null ? Known(variable.Type) : CheckIndexes(member.MemberName, member.MemberSpan, variable.Type, indexes);
            }
            case InvalidAccessByDotExpression invalid:
                ResolveInstance(invalid.Name, invalid.NameSpan, quiet: true);
                return null;
            case FunctionCallExpression call:
                return CheckCall(call.Name, call.NameSpan, call.Arguments);
            case BinaryExpression binary:
                return CheckBinary(binary);
            case UnaryExpression unary:
                return CheckUnary(unary);
            case ArrayInitializerExpression initializer:
                Error(initializer.Span, "A list [value, ...] is only allowed as the initial value of an array");
                return null;
            default:
                return null;
        }
    }

    private StType? CheckVariableValue(VariableExpression variable)
    {
        if (variable.Name.Length == 0) return null;
        if (IsFunction && Same(variable.Name, _unit.Name))
        {
            _symbols.Add(new FunctionResultSymbol(variable.Name, variable.NameSpan, FileId));
            return _unit.Function is null ? null : Known(_unit.Function.Type);
        }

        var declared = _unit.GetVariable(variable.Name);
        if (declared is not null)
        {
            _symbols.Add(new VariableUsageSymbol(variable.Name, variable.NameSpan, FileId));
            if (declared is VariableAsFunctionBlockInstance)
            {
                Error(variable.NameSpan, $"'{variable.Name}' is a function block instance, not a value; read its outputs as {variable.Name}.output");
                return null;
            }

            return Known(declared.Type);
        }

        if (SystemConstants.Find(variable.Name) is { } constant)
        {
            return constant.Type;
        }

        Error(variable.NameSpan, FindFunctionUnit(variable.Name) is not null
            ? $"'{variable.Name}' is a function; call it as {variable.Name}(...)"
            : $"Undeclared variable '{variable.Name}'");
        return null;
    }

    private StType? CheckArrayElement(ArrayElementExpression element)
    {
        var declared = _unit.GetVariable(element.Name);
        if (declared is null)
        {
            Error(element.NameSpan, $"Undeclared variable '{element.Name}'");
            foreach (var index in element.Indexes) CheckExpression(index);
            return null;
        }

        _symbols.Add(new VariableUsageSymbol(element.Name, element.NameSpan, FileId));
        return CheckIndexes(element.Name, element.NameSpan, declared.Type, element.Indexes);
    }

    private StType? CheckIndexes(string name, TextSpan nameSpan, StType type, IReadOnlyList<Expression> indexes)
    {
        foreach (var index in indexes)
        {
            var indexType = CheckExpression(index);
            if (indexType is not null && !IsInteger(indexType))
            {
                Error(index.Span, $"An array index must be UDINT, not {Describe(indexType)}");
            }
        }

        if (type is not ArrayType arrayType)
        {
            if (type != ConstantValues.UnknownType) Error(nameSpan, $"'{name}' is not an array");
            return null;
        }

        if (indexes.Count != arrayType.Ranges.Count)
        {
            Error(nameSpan, $"'{name}' has {arrayType.Ranges.Count} dimension(s), so it takes {arrayType.Ranges.Count} index(es)");
            return Known(arrayType.ElementType);
        }

        for (var i = 0; i < indexes.Count; i++)
        {
            var range = arrayType.Ranges[i];
            if (ConstantValues.TryEvaluate(indexes[i], StType.Int, out var value, out _) && value is uint constant
                && (constant < range.Start || constant > range.End))
            {
                Error(indexes[i].Span, $"The index {constant} is outside {range.Start}..{range.End}");
            }
        }

        return Known(arrayType.ElementType);
    }

    private StType? CheckCall(string name, TextSpan nameSpan, IReadOnlyList<CallArgument> arguments)
    {
        _symbols.Add(new FunctionInvocationSymbol(name, nameSpan, FileId));
        var target = FindFunctionUnit(name);
        if (target?.Function is not { } function)
        {
            Error(nameSpan, FindFunctionBlockUnit(name) is not null
                ? $"'{name}' is a function block; declare an instance of it and call the instance"
                : _unit.GetVariable(name) is not null ? $"'{name}' is a variable, not a function" : $"Unknown function '{name}'");
            foreach (var argument in arguments) CheckExpression(argument.Value);
            return null;
        }

        if (target == _unit)
        {
            Error(nameSpan, "A function cannot call itself");
        }
        else
        {
            _invoked.Add(target.Name);
        }

        var parameters = function.Arguments.ToList();
        var position = 0;
        var named = false;
        foreach (var argument in arguments)
        {
            var value = CheckExpression(argument.Value);
            if (argument.Name is null)
            {
                if (named)
                {
                    Error(argument.Value.Span, "Arguments without a name must come before the named ones");
                }
                else if (position >= parameters.Count)
                {
                    Error(argument.Value.Span, $"'{function.Name}' takes {parameters.Count} argument(s)");
                }
                else
                {
                    CheckAssignable(Known(parameters[position].Type), value, argument.Value.Span);
                }

                position++;
                continue;
            }

            named = true;
            if (argument.IsOutput)
            {
                Error(argument.NameSpan, "A function has no outputs; use its result");
                continue;
            }

            var parameter = parameters.FirstOrDefault(parameter => Same(parameter.Name, argument.Name));
            if (parameter is null)
            {
                Error(argument.NameSpan, $"'{function.Name}' has no input '{argument.Name}'");
                continue;
            }

            _symbols.Add(new MemberUsageSymbol(argument.Name, argument.NameSpan, FileId, function.Name));
            CheckAssignable(Known(parameter.Type), value, argument.Value.Span);
        }

        return Known(function.Type);
    }

    private StType? CheckBinary(BinaryExpression binary)
    {
        var left = CheckExpression(binary.Left);
        var right = CheckExpression(binary.Right);
        var operatorText = SyntaxPrinter.PrintOperator(binary.Operator);
        var isComparison = binary.Operator is BinaryOperator.Equal or BinaryOperator.NotEqual or BinaryOperator.Less
            or BinaryOperator.LessOrEqual or BinaryOperator.Greater or BinaryOperator.GreaterOrEqual;
        if (left is ArrayType || right is ArrayType)
        {
            Error(binary.Span, $"'{operatorText}' cannot take a whole array; use an element a[i]");
            return null;
        }

        if (left is null || right is null)
        {
            return isComparison ? StType.Bool : left ?? right;
        }

        switch (binary.Operator)
        {
            case BinaryOperator.And or BinaryOperator.Or or BinaryOperator.Xor:
                if (left == StType.Bool && right == StType.Bool) return StType.Bool;
                if (IsInteger(left) && IsInteger(right)) return StType.Int;
                Error(binary.Span, $"{operatorText} needs two BOOL or two UDINT values, not {Describe(left)} and {Describe(right)}");
                return null;
            case BinaryOperator.Equal or BinaryOperator.NotEqual:
                if ((left == StType.Bool) == (right == StType.Bool)) return StType.Bool;
                Error(binary.Span, $"Cannot compare {Describe(left)} with {Describe(right)}");
                return StType.Bool;
            case BinaryOperator.Less or BinaryOperator.LessOrEqual or BinaryOperator.Greater or BinaryOperator.GreaterOrEqual:
                if (IsNumeric(left) && IsNumeric(right)) return StType.Bool;
                Error(binary.Span, $"'{operatorText}' needs numbers, not {Describe(left)} and {Describe(right)}");
                return StType.Bool;
            default:
                if (IsNumeric(left) && IsNumeric(right)) return ArithmeticResult(binary.Operator, left, right);
                Error(binary.Span, $"'{operatorText}' needs numbers, not {Describe(left)} and {Describe(right)}");
                return null;
        }
    }

    internal static StType ArithmeticResult(BinaryOperator @operator, StType left, StType right)
    {
        if (left == StType.Real || right == StType.Real) return StType.Real;
        if (@operator == BinaryOperator.Subtract && left == StType.DateTimeSince2000 && right == StType.DateTimeSince2000) return StType.Time;
        if (left == StType.DateTimeSince2000 || right == StType.DateTimeSince2000) return StType.DateTimeSince2000;
        if (left == StType.Time || right == StType.Time) return StType.Time;
        if (left == StType.Int || right == StType.Int) return StType.Int;
        return StType.AnyNumber;
    }

    private StType? CheckUnary(UnaryExpression unary)
    {
        var operand = CheckExpression(unary.Operand);
        if (operand is null) return null;
        if (unary.Operator == UnaryOperator.Not)
        {
            if (operand == StType.Bool) return StType.Bool;
            if (IsInteger(operand)) return StType.Int;
            Error(unary.Span, $"NOT needs a BOOL or UDINT value, not {Describe(operand)}");
            return null;
        }

        if (IsNumeric(operand)) return operand;
        Error(unary.Span, $"'-' needs a number, not {Describe(operand)}");
        return null;
    }

    private void CheckAssignable(StType? target, StType? source, TextSpan span)
    {
        if (target is null || source is null || IsAssignable(target, source))
        {
            return;
        }

        Error(span, $"Cannot assign {Describe(source)} to {Describe(target)}");
    }

    private static bool IsAssignable(StType target, StType source)
    {
        if (target is ArrayType targetArray)
        {
            return source is ArrayType sourceArray && Same(targetArray.ElementType.Name, sourceArray.ElementType.Name)
                   && ConstantValues.ElementCount(targetArray) == ConstantValues.ElementCount(sourceArray);
        }

        if (source is ArrayType || target is FunctionBlockType || source is FunctionBlockType) return false;
        return target == StType.Bool ? source == StType.Bool : IsNumeric(target) && IsNumeric(source);
    }

    private static StType? Known(StType type) => type == ConstantValues.UnknownType ? null : type;

    private static bool IsInteger(StType type) => type == StType.Int || type == StType.AnyNumber;

    private static bool IsNumeric(StType type) =>
        type == StType.Int || type == StType.AnyNumber || type == StType.Real || type == StType.Time || type == StType.DateTimeSince2000;

    private static string Describe(StType type) => type switch
    {
        _ when type == StType.AnyNumber => "a number",
        ArrayType => $"an array ({type})",
        FunctionBlockType => $"a function block instance ({type})",
        _ => type.Name
    };
}
