// Stand-in for the ST parser library: the lexer that turns ST text into tokens.
namespace StParser;

/// <summary>
/// Kinds of tokens. Block keywords are grouped under the names the editor's indentation strategy
/// lists, so a line holding an opener indents the next line:
/// <see cref="Function"/> FUNCTION, <see cref="FunctionBlock"/> FUNCTION_BLOCK, <see cref="MainStatement"/>
/// PROGRAM, <see cref="OpenPars3"/> the declaration sections VAR, VAR_INPUT, VAR_OUTPUT, VAR_IN_OUT,
/// <see cref="FuncBlock"/> the keywords that open a statement block IF, THEN, CASE, FOR, WHILE, REPEAT;
/// the closers are <see cref="EndFunction"/>, <see cref="EndFunctionBlock"/>, <see cref="EndMainStatement"/>
/// END_PROGRAM, <see cref="End3"/> END_VAR, <see cref="EndIfStatement"/>, <see cref="ElsIfStatement"/> ELSIF,
/// <see cref="ElseStatement"/> ELSE, <see cref="EndCase"/>, <see cref="EndFor"/>, <see cref="EndWhile"/>,
/// <see cref="EndRepeat"/>. Every other reserved word is <see cref="Keyword"/>; tell them apart by the text
/// (<see cref="Token.Is"/>).
/// </summary>
public enum TokenType
{
    Unknown,
    Identifier,
    IntegerLiteral,
    RealLiteral,
    TimeLiteral,
    DateTimeLiteral,
    BooleanLiteral,
    /// <summary>A <c>///</c> documentation line, up to the end of the line.</summary>
    Documentation,
    Keyword,
    Function,
    EndFunction,
    FunctionBlock,
    EndFunctionBlock,
    MainStatement,
    EndMainStatement,
    OpenPars3,
    End3,
    FuncBlock,
    EndIfStatement,
    ElsIfStatement,
    ElseStatement,
    EndCase,
    EndFor,
    EndWhile,
    EndRepeat,
    Assign,
    OutputAssign,
    Colon,
    Semicolon,
    Comma,
    Dot,
    Range,
    LeftParenthesis,
    RightParenthesis,
    LeftBracket,
    RightBracket,
    Plus,
    Minus,
    Multiply,
    Divide,
    Equal,
    NotEqual,
    Less,
    LessOrEqual,
    Greater,
    GreaterOrEqual,
    Ampersand,
    /// <summary>The end of the text; only the parser adds it.</summary>
    EndOfFile,
}

/// <summary>One token: its kind, its text and its place (line and column 1-based).</summary>
public sealed class Token
{
    public Token(TokenType type, string text, int offset, int line, int column, string? error = null)
    {
        Type = type;
        Text = text;
        Offset = offset;
        Line = line;
        Column = column;
        Error = error;
    }

    public TokenType Type { get; }

    public string Text { get; }

    public int Offset { get; }

    public int Length => Text.Length;

    public int Line { get; }

    public int Column { get; }

    /// <summary>Why the lexer could not read this text, for <see cref="TokenType.Unknown"/> tokens.</summary>
    public string? Error { get; }

    public TextSpan Span => new(Offset, Length, Line, Column);

    /// <summary>True for a reserved word spelled <paramref name="keyword"/> (any case).</summary>
    public bool Is(string keyword) =>
        Type is not (TokenType.Identifier or TokenType.Unknown or TokenType.Documentation or TokenType.EndOfFile)
        && string.Equals(Text, keyword, StringComparison.OrdinalIgnoreCase);

    public override string ToString() => $"{Type} '{Text}' ({Line},{Column})";
}

/// <summary>Reads ST text into tokens. Keywords are case-insensitive; comments are dropped.</summary>
public sealed class Lexer
{
    private static readonly Dictionary<string, TokenType> ReservedWords = new(StringComparer.OrdinalIgnoreCase)
    {
        ["FUNCTION"] = TokenType.Function,
        ["END_FUNCTION"] = TokenType.EndFunction,
        ["FUNCTION_BLOCK"] = TokenType.FunctionBlock,
        ["END_FUNCTION_BLOCK"] = TokenType.EndFunctionBlock,
        ["PROGRAM"] = TokenType.MainStatement,
        ["END_PROGRAM"] = TokenType.EndMainStatement,
        ["VAR"] = TokenType.OpenPars3,
        ["VAR_INPUT"] = TokenType.OpenPars3,
        ["VAR_OUTPUT"] = TokenType.OpenPars3,
        ["VAR_IN_OUT"] = TokenType.OpenPars3,
        ["END_VAR"] = TokenType.End3,
        ["IF"] = TokenType.FuncBlock,
        ["THEN"] = TokenType.FuncBlock,
        ["CASE"] = TokenType.FuncBlock,
        ["FOR"] = TokenType.FuncBlock,
        ["WHILE"] = TokenType.FuncBlock,
        ["REPEAT"] = TokenType.FuncBlock,
        ["ELSIF"] = TokenType.ElsIfStatement,
        ["ELSE"] = TokenType.ElseStatement,
        ["END_IF"] = TokenType.EndIfStatement,
        ["END_CASE"] = TokenType.EndCase,
        ["END_FOR"] = TokenType.EndFor,
        ["END_WHILE"] = TokenType.EndWhile,
        ["END_REPEAT"] = TokenType.EndRepeat,
        ["TRUE"] = TokenType.BooleanLiteral,
        ["FALSE"] = TokenType.BooleanLiteral,
        ["OF"] = TokenType.Keyword,
        ["TO"] = TokenType.Keyword,
        ["BY"] = TokenType.Keyword,
        ["DO"] = TokenType.Keyword,
        ["UNTIL"] = TokenType.Keyword,
        ["EXIT"] = TokenType.Keyword,
        ["CONTINUE"] = TokenType.Keyword,
        ["RETURN"] = TokenType.Keyword,
        ["ARRAY"] = TokenType.Keyword,
        ["AND"] = TokenType.Keyword,
        ["OR"] = TokenType.Keyword,
        ["XOR"] = TokenType.Keyword,
        ["NOT"] = TokenType.Keyword,
        ["MOD"] = TokenType.Keyword,
    };

    /// <summary>The reserved words; none of them can name a variable or a unit.</summary>
    public static IReadOnlyCollection<string> Keywords => ReservedWords.Keys;

    private string _text = string.Empty;
    private int _position;
    private int _line;
    private int _column;

    /// <summary>All tokens of <paramref name="text"/> in order, documentation lines included, comments left out.</summary>
    public IReadOnlyList<Token> Analyze(string text)
    {
        _text = text ?? string.Empty;
        _position = 0;
        _line = 1;
        _column = 1;
        var tokens = new List<Token>();
        while (true)
        {
            SkipWhitespaceAndComments(tokens);
            if (_position >= _text.Length)
            {
                return tokens;
            }

            tokens.Add(ReadToken());
        }
    }

    private char Peek(int ahead = 0) => _position + ahead < _text.Length ? _text[_position + ahead] : '\0';

    private void Advance(int count = 1)
    {
        for (var i = 0; i < count && _position < _text.Length; i++)
        {
            var c = _text[_position++];
            if (c == '\n' || (c == '\r' && Peek() != '\n'))
            {
                _line++;
                _column = 1;
            }
            else if (c != '\r')
            {
                _column++;
            }
        }
    }

    private void SkipWhitespaceAndComments(List<Token> tokens)
    {
        while (_position < _text.Length)
        {
            var c = Peek();
            if (char.IsWhiteSpace(c))
            {
                Advance();
            }
            else if (c == '/' && Peek(1) == '/')
            {
                var start = _position;
                var line = _line;
                var column = _column;
                while (_position < _text.Length && Peek() != '\n' && Peek() != '\r')
                {
                    Advance();
                }

                var comment = _text[start.._position];
                if (comment.StartsWith("///", StringComparison.Ordinal) && !comment.StartsWith("////", StringComparison.Ordinal))
                {
                    tokens.Add(new Token(TokenType.Documentation, comment, start, line, column));
                }
            }
            else if (c == '(' && Peek(1) == '*')
            {
                var start = _position;
                var line = _line;
                var column = _column;
                Advance(2);
                while (_position < _text.Length && !(Peek() == '*' && Peek(1) == ')'))
                {
                    Advance();
                }

                if (_position >= _text.Length)
                {
                    tokens.Add(new Token(TokenType.Unknown, "(*", start, line, column, "The comment is not closed with '*)'"));
                    return;
                }

                Advance(2);
            }
            else
            {
                return;
            }
        }
    }

    private Token ReadToken()
    {
        var start = _position;
        var line = _line;
        var column = _column;
        var c = Peek();

        Token Make(TokenType type, int length, string? error = null)
        {
            Advance(length);
            return new Token(type, _text.Substring(start, _position - start), start, line, column, error);
        }

        if (char.IsLetter(c) || c == '_')
        {
            var end = _position;
            while (end < _text.Length && (char.IsLetterOrDigit(_text[end]) || _text[end] == '_'))
            {
                end++;
            }

            var word = _text[start..end];
            if (end < _text.Length && _text[end] == '#')
            {
                var upper = word.ToUpperInvariant();
                if (upper is "T" or "TIME")
                {
                    return Make(TokenType.TimeLiteral, end + 1 - start + CountWhile(end + 1, ch => char.IsLetterOrDigit(ch) || ch is '_' or '.'));
                }

                if (upper is "DT" or "DATE_AND_TIME")
                {
                    return Make(TokenType.DateTimeLiteral, end + 1 - start + CountWhile(end + 1, ch => char.IsDigit(ch) || ch is '-' or ':'));
                }
            }

            return Make(ReservedWords.TryGetValue(word, out var type) ? type : TokenType.Identifier, word.Length);
        }

        if (char.IsDigit(c))
        {
            return ReadNumber(start, line, column);
        }

        switch (c)
        {
            case ':':
                return Peek(1) == '=' ? Make(TokenType.Assign, 2) : Make(TokenType.Colon, 1);
            case '=':
                return Peek(1) == '>' ? Make(TokenType.OutputAssign, 2) : Make(TokenType.Equal, 1);
            case '<':
                return Peek(1) == '=' ? Make(TokenType.LessOrEqual, 2)
                    : Peek(1) == '>' ? Make(TokenType.NotEqual, 2) : Make(TokenType.Less, 1);
            case '>':
                return Peek(1) == '=' ? Make(TokenType.GreaterOrEqual, 2) : Make(TokenType.Greater, 1);
            case '.':
                return Peek(1) == '.' ? Make(TokenType.Range, 2) : Make(TokenType.Dot, 1);
            case ';': return Make(TokenType.Semicolon, 1);
            case ',': return Make(TokenType.Comma, 1);
            case '(': return Make(TokenType.LeftParenthesis, 1);
            case ')': return Make(TokenType.RightParenthesis, 1);
            case '[': return Make(TokenType.LeftBracket, 1);
            case ']': return Make(TokenType.RightBracket, 1);
            case '+': return Make(TokenType.Plus, 1);
            case '-': return Make(TokenType.Minus, 1);
            case '*': return Make(TokenType.Multiply, 1);
            case '/': return Make(TokenType.Divide, 1);
            case '&': return Make(TokenType.Ampersand, 1);
            case '\'':
            case '"':
            {
                var length = 1 + CountWhile(_position + 1, ch => ch != c && ch != '\n' && ch != '\r');
                if (Peek(length) == c) length++;
                return Make(TokenType.Unknown, length, "Strings are not supported");
            }
            default:
                return Make(TokenType.Unknown, 1, $"Unexpected character '{c}'");
        }
    }

    private Token ReadNumber(int start, int line, int column)
    {
        var length = CountWhile(_position, ch => char.IsDigit(ch) || ch == '_');
        var type = TokenType.IntegerLiteral;
        if (Peek(length) == '#')
        {
            // Based integers: 2#1010, 8#17, 16#FF.
            length += 1 + CountWhile(_position + length + 1, ch => char.IsLetterOrDigit(ch) || ch == '_');
        }
        else if (Peek(length) == '.' && char.IsDigit(Peek(length + 1)))
        {
            type = TokenType.RealLiteral;
            length += 1 + CountWhile(_position + length + 1, ch => char.IsDigit(ch) || ch == '_');
            if (Peek(length) is 'e' or 'E')
            {
                var sign = Peek(length + 1) is '+' or '-' ? 1 : 0;
                if (char.IsDigit(Peek(length + 1 + sign)))
                {
                    length += 1 + sign + CountWhile(_position + length + 1 + sign, char.IsDigit);
                }
            }
        }

        Advance(length);
        return new Token(type, _text.Substring(start, length), start, line, column);
    }

    private int CountWhile(int from, Func<char, bool> predicate)
    {
        var end = from;
        while (end < _text.Length && predicate(_text[end]))
        {
            end++;
        }

        return end - from;
    }
}
