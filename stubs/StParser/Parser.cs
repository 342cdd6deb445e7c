// Stand-in for the ST parser library: the error-tolerant recursive-descent parser of one source file.
using StParser.Assignment;
using StParser.Expressions;
using StParser.Parsers;
using StParser.Statements;
using StParser.Types;

namespace StParser;

/// <summary>What <see cref="Parser.Parse"/> read from one source file.</summary>
public sealed class ParseResult
{
    internal ParseResult(PouStatement? unit, IReadOnlyList<ISyntaxNode> rootNodes, IReadOnlyList<ProgramError> errors)
    {
        Unit = unit;
        RootNodes = rootNodes;
        Errors = errors;
    }

    /// <summary>The first FUNCTION or FUNCTION_BLOCK of the file, or null when there is none.</summary>
    public PouStatement? Unit { get; }

    /// <summary>The top-level nodes: <see cref="Unit"/> first, then anything else found at the top level.</summary>
    public IReadOnlyList<ISyntaxNode> RootNodes { get; }

    /// <summary>The syntax errors, in text order.</summary>
    public IReadOnlyList<ProgramError> Errors { get; }
}

/// <summary>
/// Parses one source file holding one FUNCTION or FUNCTION_BLOCK. It never throws on bad text: it reports
/// a syntax error, skips as little as it can and goes on, because the text is parsed while the user types.
/// </summary>
public sealed class Parser
{
    private List<Token> _tokens = new();
    private List<Token> _documentation = new();
    private List<ProgramError> _errors = new();
    private string _sourceFileId = string.Empty;
    private int _position;

    public ParseResult Parse(string code, string sourceFileId = "")
    {
        _sourceFileId = sourceFileId;
        _errors = new List<ProgramError>();
        _position = 0;
        var all = new Lexer().Analyze(code ?? string.Empty);
        _documentation = all.Where(token => token.Type == TokenType.Documentation).ToList();
        _tokens = new List<Token>();
        foreach (var token in all.Where(token => token.Type != TokenType.Documentation))
        {
            if (token.Type == TokenType.Unknown)
            {
                Error(token.Span, token.Error ?? $"Unexpected '{token.Text}'");
            }
            else
            {
                _tokens.Add(token);
            }
        }

        var endOffset = (code ?? string.Empty).Length;
        var last = all.Count > 0 ? all[^1] : null;
        _tokens.Add(new Token(TokenType.EndOfFile, string.Empty, endOffset,
            last?.Line ?? 1, last is null ? 1 : last.Column + last.Length));

        PouStatement? unit = null;
        var roots = new List<ISyntaxNode>();
        while (Current.Type != TokenType.EndOfFile)
        {
            if (Current.Type is TokenType.Function or TokenType.FunctionBlock)
            {
                var pou = ParsePou();
                if (unit is null)
                {
                    unit = pou;
                }
                else
                {
                    Error(pou.KeywordSpan, "A file holds one FUNCTION or FUNCTION_BLOCK; this one is not compiled");
                    roots.Add(pou);
                }

                continue;
            }

            var first = Current;
            Error(first.Span, unit is null
                ? $"Expected FUNCTION or FUNCTION_BLOCK, found '{first.Text}'"
                : $"Unexpected '{first.Text}' after the end of {(unit is FunctionStatement ? "the function" : "the function block")}");
            while (Current.Type is not (TokenType.EndOfFile or TokenType.Function or TokenType.FunctionBlock))
            {
                Advance();
            }

            roots.Add(new InvalidStatement { Span = TextSpan.Between(first.Span, Previous.Span) });
        }

        if (unit is not null)
        {
            roots.Insert(0, unit);
            AttachDocumentation(unit);
        }

        var errors = _errors.OrderBy(error => error.Offset).ToList();
        return new ParseResult(unit, roots, errors);
    }

    private Token Current => _tokens[_position];

    private Token Previous => _position > 0 ? _tokens[_position - 1] : _tokens[0];

    private Token PeekNext(int ahead = 1) => _tokens[Math.Min(_position + ahead, _tokens.Count - 1)];

    private Token Advance()
    {
        var token = Current;
        if (_position < _tokens.Count - 1)
        {
            _position++;
        }

        return token;
    }

    private void Error(TextSpan span, string message)
    {
        if (_errors.Any(error => error.Offset == span.Offset))
        {
            return;
        }

        _errors.Add(new ProgramError(span.Offset, span.Line, span.Column, span.Length, message, _sourceFileId));
    }

    /// <summary>Where a missing token is reported: the token before it.</summary>
    private TextSpan MissingSpan => Previous.Span;

    /// <summary>An empty span just after the previous token, for nodes that stand for missing text.</summary>
    private TextSpan EmptySpanAfterPrevious =>
        new(Previous.Offset + Previous.Length, 0, Previous.Line, Previous.Column + Previous.Length);

    private TextSpan SpanFrom(TextSpan start) => TextSpan.Between(start, Previous.Span);

    private bool Expect(TokenType type, string what)
    {
        if (Current.Type == type)
        {
            Advance();
            return true;
        }

        Error(MissingSpan, $"Expected {what}");
        return false;
    }

    private bool ExpectKeyword(string keyword)
    {
        if (Current.Is(keyword))
        {
            Advance();
            return true;
        }

        Error(MissingSpan, $"Expected {keyword}");
        return false;
    }

    private void ExpectSemicolon()
    {
        if (Current.Type == TokenType.Semicolon)
        {
            Advance();
        }
        else
        {
            Error(MissingSpan, "Expected ';'");
        }
    }

    private void SkipOptionalSemicolon()
    {
        if (Current.Type == TokenType.Semicolon)
        {
            Advance();
        }
    }

    // ---------------------------------------------------------------- units and declarations

    private PouStatement ParsePou()
    {
        var keyword = Advance();
        var isFunction = keyword.Type == TokenType.Function;
        var kind = isFunction ? "FUNCTION" : "FUNCTION_BLOCK";
        PouStatement pou = isFunction ? new FunctionStatement() : new FunctionBlockStatement();
        pou.KeywordSpan = keyword.Span;
        pou.NameSpan = keyword.Span;
        if (Current.Type == TokenType.Identifier)
        {
            var name = Advance();
            pou.Name = name.Text;
            pou.NameSpan = name.Span;
        }
        else
        {
            Error(keyword.Span, $"Expected the name of the {(isFunction ? "function" : "function block")} after {kind}");
        }

        if (isFunction)
        {
            if (Current.Type == TokenType.Colon)
            {
                Advance();
                ((FunctionStatement)pou).ReturnType = ParseType();
            }
            else
            {
                Error(pou.NameSpan, $"The function has no return type; write FUNCTION {(pou.HasName ? pou.Name : "Name")} : type");
            }
        }
        else if (Current.Type == TokenType.Colon)
        {
            var colon = Advance();
            Error(colon.Span, "A function block has no return type");
            ParseType();
        }

        var sections = new List<VariableStatement>();
        while (Current.Type == TokenType.OpenPars3)
        {
            sections.Add(ParseVariableSection());
        }

        pou.BodyStart = Current.Offset;
        var body = new List<Statement>();
        var end = isFunction ? TokenType.EndFunction : TokenType.EndFunctionBlock;
        while (true)
        {
            body.AddRange(ParseStatements(caseBranch: false));
            if (Current.Type == TokenType.OpenPars3)
            {
                Error(Current.Span, "Declaration sections must come before the statements");
                sections.Add(ParseVariableSection());
                continue;
            }

            if (Current.Type is TokenType.EndOfFile or TokenType.Function or TokenType.FunctionBlock
                or TokenType.EndFunction or TokenType.EndFunctionBlock)
            {
                break;
            }

            Error(Current.Span, $"Unexpected '{Current.Text}'");
            body.Add(new InvalidStatement { Span = Advance().Span });
        }

        if (Current.Type == end)
        {
            Advance();
        }
        else if (Current.Type is TokenType.EndFunction or TokenType.EndFunctionBlock)
        {
            Error(Current.Span, $"Expected END_{kind}");
            Advance();
        }
        else
        {
            Error(keyword.Span, $"{kind} is not closed with END_{kind}");
        }

        SkipOptionalSemicolon();
        pou.VariableSections = sections;
        pou.Body = body;
        pou.Span = SpanFrom(keyword.Span);
        return pou;
    }

    private VariableStatement ParseVariableSection()
    {
        var keyword = Advance();
        var section = new VariableStatement
        {
            Type = keyword.Text.ToUpperInvariant() switch
            {
                "VAR_INPUT" => DeclarationType.Input,
                "VAR_OUTPUT" => DeclarationType.Output,
                "VAR_IN_OUT" => DeclarationType.InOut,
                _ => DeclarationType.None
            }
        };
        var declarations = new List<DeclarationStatement>();
        while (true)
        {
            if (Current.Type == TokenType.End3)
            {
                Advance();
                SkipOptionalSemicolon();
                break;
            }

            if (Current.Type == TokenType.Identifier)
            {
                declarations.Add(ParseDeclaration(section.Type));
                continue;
            }

            if (Current.Type is TokenType.EndOfFile or TokenType.OpenPars3 or TokenType.Function or TokenType.FunctionBlock
                or TokenType.EndFunction or TokenType.EndFunctionBlock)
            {
                Error(keyword.Span, $"{keyword.Text.ToUpperInvariant()} is not closed with END_VAR");
                break;
            }

            Error(Current.Span, $"Expected a declaration 'name : type;' or END_VAR, found '{Current.Text}'");
            Advance();
        }

        section.Declarations = declarations;
        section.Span = SpanFrom(keyword.Span);
        return section;
    }

    private DeclarationStatement ParseDeclaration(DeclarationType sectionType)
    {
        var name = Advance();
        var declaration = new DeclarationStatement { Name = name.Text, NameSpan = name.Span, Section = sectionType };
        if (Current.Type == TokenType.Comma)
        {
            Error(Current.Span, "Declare one variable per declaration");
            while (Current.Type is TokenType.Comma or TokenType.Identifier)
            {
                Advance();
            }
        }

        if (Current.Type == TokenType.Colon)
        {
            Advance();
            declaration.TypeSyntax = ParseType();
        }
        else
        {
            Error(name.Span, $"Expected ':' and a type after '{name.Text}'");
        }

        if (Current.Type == TokenType.Assign)
        {
            Advance();
            declaration.InitialValue = Current.Type == TokenType.LeftBracket ? ParseArrayInitializer() : ParseExpression();
        }

        if (Current.Type == TokenType.Semicolon)
        {
            Advance();
        }
        else
        {
            Error(MissingSpan, "Expected ';'");
            var line = Previous.Line;
            while (Current.Type is not (TokenType.Semicolon or TokenType.End3 or TokenType.OpenPars3 or TokenType.EndOfFile
                       or TokenType.Function or TokenType.FunctionBlock or TokenType.EndFunction or TokenType.EndFunctionBlock)
                   && !(Current.Type == TokenType.Identifier && Current.Line > line))
            {
                Advance();
            }

            SkipOptionalSemicolon();
        }

        declaration.Span = SpanFrom(name.Span);
        declaration.EndLine = Previous.Line;
        return declaration;
    }

    private TypeSyntax? ParseType()
    {
        if (Current.Is("ARRAY"))
        {
            var array = Advance();
            var ranges = new List<ArrayRange>();
            if (Expect(TokenType.LeftBracket, "'[' after ARRAY"))
            {
                while (true)
                {
                    var from = ParseSignedInteger();
                    Expect(TokenType.Range, "'..' between the bounds of the array");
                    var to = ParseSignedInteger();
                    ranges.Add(new ArrayRange(from, to));
                    if (Current.Type != TokenType.Comma)
                    {
                        break;
                    }

                    Advance();
                }

                Expect(TokenType.RightBracket, "']'");
            }

            ExpectKeyword("OF");
            if (Current.Type != TokenType.Identifier)
            {
                Error(MissingSpan, "Expected the element type of the array");
                return null;
            }

            var element = Advance();
            var elementType = StType.FromElementaryName(element.Text) ?? new FunctionBlockType(element.Text);
            if (ranges.Count == 0)
            {
                ranges.Add(new ArrayRange(0, 0));
            }

            return new TypeSyntax(element.Span, new ArrayType(elementType, ranges), SpanFrom(array.Span));
        }

        if (Current.Type == TokenType.Identifier)
        {
            var name = Advance();
            return new TypeSyntax(name.Span, StType.FromElementaryName(name.Text) ?? new FunctionBlockType(name.Text), name.Span);
        }

        Error(Current.Type == TokenType.EndOfFile || Current.Line != Previous.Line ? MissingSpan : Current.Span, "Expected a type name");
        return null;
    }

    private int ParseSignedInteger()
    {
        var negative = false;
        if (Current.Type == TokenType.Minus)
        {
            Advance();
            negative = true;
        }

        if (Current.Type != TokenType.IntegerLiteral)
        {
            Error(Current.Type == TokenType.EndOfFile ? MissingSpan : Current.Span, "Expected an integer array bound");
            return 0;
        }

        var token = Advance();
        var value = LiteralParser.ParseInteger(token.Text, out var error);
        if (value is null || value > int.MaxValue)
        {
            Error(token.Span, error ?? $"The array bound {token.Text} is too large");
            return 0;
        }

        return negative ? -(int)value.Value : (int)value.Value;
    }

    private ArrayInitializerExpression ParseArrayInitializer()
    {
        var open = Advance();
        var elements = new List<Expression>();
        if (Current.Type == TokenType.RightBracket)
        {
            Advance();
        }
        else
        {
            elements = ParseExpressionsToBracket();
        }

        return new ArrayInitializerExpression { Elements = elements, Span = SpanFrom(open.Span) };
    }

    // ---------------------------------------------------------------- statements

    private static bool IsBlockEnd(Token token) =>
        token.Type is TokenType.EndOfFile or TokenType.EndIfStatement or TokenType.ElsIfStatement or TokenType.ElseStatement
            or TokenType.EndCase or TokenType.EndFor or TokenType.EndWhile or TokenType.EndRepeat or TokenType.EndFunction
            or TokenType.EndFunctionBlock or TokenType.Function or TokenType.FunctionBlock or TokenType.OpenPars3
            or TokenType.End3 or TokenType.MainStatement or TokenType.EndMainStatement
        || token.Is("UNTIL");

    private bool LooksLikeCaseLabel() =>
        Current.Type == TokenType.IntegerLiteral
        || (Current.Type == TokenType.Minus && PeekNext().Type == TokenType.IntegerLiteral)
        || (Current.Type == TokenType.Identifier && PeekNext().Type is TokenType.Colon or TokenType.Comma or TokenType.Range);

    private List<Statement> ParseStatements(bool caseBranch)
    {
        var statements = new List<Statement>();
        while (!IsBlockEnd(Current) && !(caseBranch && LooksLikeCaseLabel()))
        {
            if (Current.Type == TokenType.Semicolon)
            {
                Advance();
                continue;
            }

            var before = _position;
            statements.Add(ParseStatement());
            if (_position == before)
            {
                Advance();
            }
        }

        return statements;
    }

    private Statement ParseStatement()
    {
        var token = Current;
        if (token.Is("IF")) return ParseIf();
        if (token.Is("CASE")) return ParseCase();
        if (token.Is("FOR")) return ParseFor();
        if (token.Is("WHILE")) return ParseWhile();
        if (token.Is("REPEAT")) return ParseRepeat();
        if (token.Is("EXIT") || token.Is("CONTINUE") || token.Is("RETURN"))
        {
            Advance();
            Statement statement = token.Text.ToUpperInvariant() switch
            {
                "EXIT" => new ExitStatement(),
                "CONTINUE" => new ContinueStatement(),
                _ => new ReturnStatement()
            };
            ExpectSemicolon();
            statement.Span = SpanFrom(token.Span);
            return statement;
        }

        if (token.Type == TokenType.Identifier)
        {
            return ParseIdentifierStatement();
        }

        Error(token.Span, $"Unexpected '{token.Text}'; expected a statement");
        Advance();
        return new InvalidStatement { Span = token.Span };
    }

    private Statement ParseIdentifierStatement()
    {
        var name = Advance();
        switch (Current.Type)
        {
            case TokenType.LeftParenthesis:
            {
                Advance();
                var arguments = ParseArguments();
                Expect(TokenType.RightParenthesis, "')'");
                var invocation = new IdentifierInvocationStatement
                {
                    Name = name.Text, NameSpan = name.Span, Arguments = arguments, Span = SpanFrom(name.Span)
                };
                ExpectSemicolon();
                return invocation;
            }
            case TokenType.Dot:
            {
                var dot = Advance();
                if (Current.Type != TokenType.Identifier || Current.Line != dot.Line)
                {
                    Error(dot.Span, $"Expected a member name after '{name.Text}.'");
                    var invalid = new InvalidAssignmentByDotStatement
                    {
                        Name = name.Text, NameSpan = name.Span, MemberSpan = new TextSpan(dot.Offset + 1, 0, dot.Line, dot.Column + 1),
                        Span = SpanFrom(name.Span)
                    };
                    SkipOptionalSemicolon();
                    return invalid;
                }

                var member = Advance();
                if (Current.Type == TokenType.LeftBracket)
                {
                    var indexes = ParseIndexes();
                    Error(SpanFrom(name.Span), "An array member of a function block instance cannot be assigned");
                    SkipRestOfStatement();
                    return new InvalidStatement
                    {
                        Span = SpanFrom(name.Span),
                        Expression = new IdentifierArrayVariableAccessByDotExpression
                        {
                            IdentifierNameBeforeDot = name.Text, NameBeforeDotSpan = name.Span, MemberName = member.Text,
                            MemberSpan = member.Span, Indexes = indexes, Span = TextSpan.Between(name.Span, member.Span)
                        }
                    };
                }

                if (Current.Type != TokenType.Assign)
                {
                    Error(member.Span, $"Expected ':=' after '{name.Text}.{member.Text}'");
                    var invalid = new InvalidAssignmentByDotStatement
                    {
                        Name = name.Text, NameSpan = name.Span, MemberName = member.Text, MemberSpan = member.Span,
                        Span = SpanFrom(name.Span)
                    };
                    SkipOptionalSemicolon();
                    return invalid;
                }

                var target = new FunctionBlockAccessAssignmentTarget
                {
                    Name = name.Text, NameSpan = name.Span, MemberName = member.Text, MemberSpan = member.Span,
                    Span = TextSpan.Between(name.Span, member.Span)
                };
                return ParseAssignmentRest(target);
            }
            case TokenType.LeftBracket:
            {
                var indexes = ParseIndexes();
                var target = new ArrayElementExpression { Name = name.Text, NameSpan = name.Span, Indexes = indexes, Span = SpanFrom(name.Span) };
                if (Current.Type != TokenType.Assign)
                {
                    Error(MissingSpan, "Expected ':='");
                    SkipRestOfStatement();
                    return new InvalidStatement { Expression = target, Span = SpanFrom(name.Span) };
                }

                return ParseAssignmentRest(target);
            }
            case TokenType.Assign:
                return ParseAssignmentRest(new VariableExpression { Name = name.Text, NameSpan = name.Span, Span = name.Span });
            default:
            {
                Error(name.Span, $"Expected ':=' or '(' after '{name.Text}'");
                var invalid = new InvalidStatement
                {
                    Expression = new VariableExpression { Name = name.Text, NameSpan = name.Span, Span = name.Span },
                    Span = name.Span
                };
                SkipOptionalSemicolon();
                return invalid;
            }
        }
    }

    private AssignmentStatement ParseAssignmentRest(VariableExpression target)
    {
        Advance();
        var expression = ParseExpression();
        ExpectSemicolon();
        return new AssignmentStatement { Target = target, Expression = expression, Span = SpanFrom(target.Span) };
    }

    private void SkipRestOfStatement()
    {
        var line = Previous.Line;
        while (!IsBlockEnd(Current) && Current.Type != TokenType.Semicolon && Current.Line == line)
        {
            Advance();
        }

        SkipOptionalSemicolon();
    }

    private List<CallArgument> ParseArguments()
    {
        var arguments = new List<CallArgument>();
        if (Current.Type == TokenType.RightParenthesis)
        {
            return arguments;
        }

        while (true)
        {
            if (Current.Type == TokenType.Identifier && PeekNext().Type is TokenType.Assign or TokenType.OutputAssign)
            {
                var name = Advance();
                var isOutput = Advance().Type == TokenType.OutputAssign;
                arguments.Add(new CallArgument(name.Text, name.Span, isOutput, ParseExpression()));
            }
            else if (CanStartExpression(Current))
            {
                arguments.Add(new CallArgument(null, default, false, ParseExpression()));
            }
            else
            {
                break;
            }

            if (Current.Type != TokenType.Comma)
            {
                break;
            }

            Advance();
        }

        return arguments;
    }

    private static bool CanStartExpression(Token token) =>
        token.Type is TokenType.Identifier or TokenType.IntegerLiteral or TokenType.RealLiteral or TokenType.TimeLiteral
            or TokenType.DateTimeLiteral or TokenType.BooleanLiteral or TokenType.LeftParenthesis or TokenType.Minus
        || token.Is("NOT");

    private List<Expression> ParseIndexes()
    {
        Advance();
        return ParseExpressionsToBracket();
    }

    /// <summary>Comma-separated expressions up to and including the closing ']'.</summary>
    private List<Expression> ParseExpressionsToBracket()
    {
        var expressions = new List<Expression>();
        while (true)
        {
            expressions.Add(ParseExpression());
            if (Current.Type != TokenType.Comma)
            {
                break;
            }

            Advance();
        }

        Expect(TokenType.RightBracket, "']'");
        return expressions;
    }

    private IfStatement ParseIf()
    {
        var keyword = Advance();
        var branches = new List<ConditionalBranch>();
        var condition = ParseExpression();
        ExpectKeyword("THEN");
        branches.Add(new ConditionalBranch(condition, ParseStatements(caseBranch: false)));
        while (Current.Type == TokenType.ElsIfStatement)
        {
            Advance();
            condition = ParseExpression();
            ExpectKeyword("THEN");
            branches.Add(new ConditionalBranch(condition, ParseStatements(caseBranch: false)));
        }

        List<Statement>? elseStatements = null;
        if (Current.Type == TokenType.ElseStatement)
        {
            Advance();
            elseStatements = ParseStatements(caseBranch: false);
        }

        CloseBlock(TokenType.EndIfStatement, keyword, "IF", "END_IF");
        return new IfStatement { Branches = branches, ElseStatements = elseStatements, Span = SpanFrom(keyword.Span) };
    }

    private void CloseBlock(TokenType end, Token opener, string name, string endName)
    {
        if (Current.Type == end)
        {
            Advance();
            SkipOptionalSemicolon();
        }
        else
        {
            Error(opener.Span, $"{name} is not closed with {endName}");
        }
    }

    private CaseStatement ParseCase()
    {
        var keyword = Advance();
        var selector = ParseExpression();
        ExpectKeyword("OF");
        var branches = new List<CaseBranch>();
        List<Statement>? elseStatements = null;
        while (true)
        {
            if (Current.Type == TokenType.ElseStatement)
            {
                Advance();
                elseStatements = ParseStatements(caseBranch: false);
                continue;
            }

            if (Current.Type == TokenType.EndCase || IsBlockEnd(Current))
            {
                break;
            }

            if (!LooksLikeCaseLabel() && !CanStartExpression(Current))
            {
                Error(Current.Span, $"Expected a case label, ELSE or END_CASE, found '{Current.Text}'");
                Advance();
                continue;
            }

            var labels = new List<CaseLabel>();
            while (true)
            {
                var from = ParseExpression();
                Expression? to = null;
                if (Current.Type == TokenType.Range)
                {
                    Advance();
                    to = ParseExpression();
                }

                labels.Add(new CaseLabel(from, to));
                if (Current.Type != TokenType.Comma)
                {
                    break;
                }

                Advance();
            }

            Expect(TokenType.Colon, "':' after the case label");
            branches.Add(new CaseBranch(labels, ParseStatements(caseBranch: true)));
        }

        CloseBlock(TokenType.EndCase, keyword, "CASE", "END_CASE");
        return new CaseStatement { Selector = selector, Branches = branches, ElseStatements = elseStatements, Span = SpanFrom(keyword.Span) };
    }

    private ForStatement ParseFor()
    {
        var keyword = Advance();
        VariableExpression variable;
        if (Current.Type == TokenType.Identifier)
        {
            var name = Advance();
            variable = new VariableExpression { Name = name.Text, NameSpan = name.Span, Span = name.Span };
        }
        else
        {
            Error(MissingSpan, "Expected the control variable after FOR");
            variable = new VariableExpression { Span = EmptySpanAfterPrevious, NameSpan = EmptySpanAfterPrevious };
        }

        Expect(TokenType.Assign, "':='");
        var from = ParseExpression();
        ExpectKeyword("TO");
        var to = ParseExpression();
        Expression? step = null;
        if (Current.Is("BY"))
        {
            Advance();
            step = ParseExpression();
        }

        ExpectKeyword("DO");
        var body = ParseStatements(caseBranch: false);
        CloseBlock(TokenType.EndFor, keyword, "FOR", "END_FOR");
        return new ForStatement { Variable = variable, From = from, To = to, Step = step, Body = body, Span = SpanFrom(keyword.Span) };
    }

    private WhileStatement ParseWhile()
    {
        var keyword = Advance();
        var condition = ParseExpression();
        ExpectKeyword("DO");
        var body = ParseStatements(caseBranch: false);
        CloseBlock(TokenType.EndWhile, keyword, "WHILE", "END_WHILE");
        return new WhileStatement { Condition = condition, Body = body, Span = SpanFrom(keyword.Span) };
    }

    private RepeatStatement ParseRepeat()
    {
        var keyword = Advance();
        var body = ParseStatements(caseBranch: false);
        Expression condition;
        if (Current.Is("UNTIL"))
        {
            Advance();
            condition = ParseExpression();
            SkipOptionalSemicolon();
        }
        else
        {
            Error(keyword.Span, "REPEAT has no UNTIL condition");
            condition = new InvalidExpression { Span = EmptySpanAfterPrevious };
        }

        CloseBlock(TokenType.EndRepeat, keyword, "REPEAT", "END_REPEAT");
        return new RepeatStatement { Body = body, Condition = condition, Span = SpanFrom(keyword.Span) };
    }

    // ---------------------------------------------------------------- expressions

    private Expression ParseExpression() => ParseBinary(0);

    private static readonly (Func<Token, bool> Matches, Func<Token, BinaryOperator> Operator)[] Levels =
    {
        (t => t.Is("OR"), _ => BinaryOperator.Or),
        (t => t.Is("XOR"), _ => BinaryOperator.Xor),
        (t => t.Is("AND") || t.Type == TokenType.Ampersand, _ => BinaryOperator.And),
        (t => t.Type is TokenType.Equal or TokenType.NotEqual or TokenType.Less or TokenType.LessOrEqual
              or TokenType.Greater or TokenType.GreaterOrEqual,
            t => t.Type switch
            {
                TokenType.Equal => BinaryOperator.Equal,
                TokenType.NotEqual => BinaryOperator.NotEqual,
                TokenType.Less => BinaryOperator.Less,
                TokenType.LessOrEqual => BinaryOperator.LessOrEqual,
                TokenType.Greater => BinaryOperator.Greater,
                _ => BinaryOperator.GreaterOrEqual
            }),
        (t => t.Type is TokenType.Plus or TokenType.Minus, t => t.Type == TokenType.Plus ? BinaryOperator.Add : BinaryOperator.Subtract),
        (t => t.Type is TokenType.Multiply or TokenType.Divide || t.Is("MOD"),
            t => t.Type == TokenType.Multiply ? BinaryOperator.Multiply : t.Type == TokenType.Divide ? BinaryOperator.Divide : BinaryOperator.Modulo),
    };

    private Expression ParseBinary(int level)
    {
        if (level == Levels.Length)
        {
            return ParseUnary();
        }

        var left = ParseBinary(level + 1);
        while (Levels[level].Matches(Current))
        {
            var @operator = Levels[level].Operator(Advance());
            var right = ParseBinary(level + 1);
            left = new BinaryExpression { Operator = @operator, Left = left, Right = right, Span = TextSpan.Between(left.Span, right.Span) };
        }

        return left;
    }

    private Expression ParseUnary()
    {
        if (Current.Type == TokenType.Minus || Current.Is("NOT"))
        {
            var op = Advance();
            var operand = ParseUnary();
            return new UnaryExpression
            {
                Operator = op.Type == TokenType.Minus ? UnaryOperator.Negate : UnaryOperator.Not,
                Operand = operand,
                Span = TextSpan.Between(op.Span, operand.Span)
            };
        }

        return ParsePrimary();
    }

    private Expression ParsePrimary()
    {
        var token = Current;
        switch (token.Type)
        {
            case TokenType.IntegerLiteral:
                return Literal(LiteralParser.ParseInteger(token.Text, out var integerError), integerError, StType.AnyNumber);
            case TokenType.RealLiteral:
                return Literal(LiteralParser.ParseReal(token.Text, out var realError), realError, StType.Real);
            case TokenType.TimeLiteral:
                return Literal(LiteralParser.ParseTime(token.Text, out var timeError), timeError, StType.Time);
            case TokenType.DateTimeLiteral:
                return Literal(LiteralParser.ParseDateTime(token.Text, out var dateError), dateError, StType.DateTimeSince2000);
            case TokenType.BooleanLiteral:
                return Literal(token.Is("TRUE"), null, StType.Bool);
            case TokenType.LeftParenthesis:
            {
                Advance();
                var inner = ParseExpression();
                Expect(TokenType.RightParenthesis, "')'");
                return new ParenthesizedExpression { Inner = inner, Span = SpanFrom(token.Span) };
            }
            case TokenType.Identifier:
                return ParseNamePrimary();
        }

        Error(token.Type == TokenType.EndOfFile || token.Line != Previous.Line ? MissingSpan : token.Span, "Expected an expression");
        return new InvalidExpression { Span = EmptySpanAfterPrevious };

        Expression Literal(object? value, string? error, StType type)
        {
            Advance();
            if (error is not null)
            {
                Error(token.Span, error);
            }

            return new LiteralExpression { Text = token.Text, Value = value, Type = type, Span = token.Span };
        }
    }

    private Expression ParseNamePrimary()
    {
        var name = Advance();
        switch (Current.Type)
        {
            case TokenType.LeftParenthesis:
            {
                Advance();
                var arguments = ParseArguments();
                Expect(TokenType.RightParenthesis, "')'");
                return new FunctionCallExpression { Name = name.Text, NameSpan = name.Span, Arguments = arguments, Span = SpanFrom(name.Span) };
            }
            case TokenType.Dot:
            {
                var dot = Advance();
                if (Current.Type != TokenType.Identifier || Current.Line != dot.Line)
                {
                    Error(dot.Span, $"Expected a member name after '{name.Text}.'");
                    return new InvalidAccessByDotExpression { Name = name.Text, NameSpan = name.Span, Span = SpanFrom(name.Span) };
                }

                var member = Advance();
                if (Current.Type == TokenType.LeftBracket)
                {
                    var indexes = ParseIndexes();
                    return new IdentifierArrayVariableAccessByDotExpression
                    {
                        IdentifierNameBeforeDot = name.Text, NameBeforeDotSpan = name.Span, MemberName = member.Text,
                        MemberSpan = member.Span, Indexes = indexes, Span = SpanFrom(name.Span)
                    };
                }

                return new IdentifierVariableAccessByDotExpression
                {
                    IdentifierNameBeforeDot = name.Text, NameBeforeDotSpan = name.Span, MemberName = member.Text,
                    MemberSpan = member.Span, Span = SpanFrom(name.Span)
                };
            }
            case TokenType.LeftBracket:
            {
                var indexes = ParseIndexes();
                return new ArrayElementExpression { Name = name.Text, NameSpan = name.Span, Indexes = indexes, Span = SpanFrom(name.Span) };
            }
            default:
                return new VariableExpression { Name = name.Text, NameSpan = name.Span, Span = name.Span };
        }
    }

    // ---------------------------------------------------------------- documentation lines

    private void AttachDocumentation(PouStatement unit)
    {
        var unitDocumentation = new List<DocumentationLineStatement>();
        var declarationDocumentation = new Dictionary<DeclarationStatement, List<DocumentationLineStatement>>();
        var looseDocumentation = new Dictionary<VariableStatement, List<DocumentationLineStatement>>();
        var headerEnd = unit.VariableSections.FirstOrDefault()?.Offset ?? unit.BodyStart;

        foreach (var token in _documentation)
        {
            var line = ReadDocumentationLine(token);
            if (token.Offset < headerEnd)
            {
                unitDocumentation.Add(line);
                continue;
            }

            var section = unit.VariableSections.FirstOrDefault(s => token.Offset >= s.Offset && token.Offset < s.Offset + s.Length);
            var owner = unit.Declarations.FirstOrDefault(d => d.Offset + d.Length <= token.Offset && d.EndLine == token.Line);
            if (owner is null && section is not null)
            {
                owner = section.Declarations.FirstOrDefault(d => d.Offset > token.Offset);
            }

            if (owner is not null)
            {
                if (!declarationDocumentation.TryGetValue(owner, out var lines))
                {
                    declarationDocumentation[owner] = lines = new List<DocumentationLineStatement>();
                }

                lines.Add(line);
            }
            else if (section is not null)
            {
                if (!looseDocumentation.TryGetValue(section, out var lines))
                {
                    looseDocumentation[section] = lines = new List<DocumentationLineStatement>();
                }

                lines.Add(line);
            }

            // A /// line in the statements is an ordinary comment.
        }

        unit.Documentation = unitDocumentation;
        foreach (var (declaration, lines) in declarationDocumentation)
        {
            declaration.Documentation = lines;
        }

        foreach (var (section, lines) in looseDocumentation)
        {
            section.LooseDocumentation = lines;
        }
    }

    private static DocumentationLineStatement ReadDocumentationLine(Token token)
    {
        var content = token.Text[3..];
        var line = new DocumentationLineStatement { Content = content, ContentOffset = token.Offset + 3, Span = token.Span };
        var badAt = DocumentationTags.FindUnreadablePart(content);
        if (badAt >= 0)
        {
            line.Invalid = new InvalidDocumentationStatement
            {
                Text = content[badAt..],
                Span = new TextSpan(token.Offset + 3 + badAt, content.Length - badAt, token.Line, token.Column + 3 + badAt)
            };
        }

        return line;
    }
}
