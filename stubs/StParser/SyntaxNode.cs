// Stand-in for the ST parser library: what every syntax node has, its place in the text and its children.
namespace StParser;

/// <summary>A place in the source text. Line and column are 1-based.</summary>
public readonly record struct TextSpan(int Offset, int Length, int Line, int Column)
{
    public int End => Offset + Length;

    /// <summary>True when <paramref name="offset"/> is one of the characters the span covers.</summary>
    public bool Contains(int offset) => offset >= Offset && offset < End;

    /// <summary>The span from the start of <paramref name="first"/> to the end of <paramref name="last"/>.</summary>
    public static TextSpan Between(TextSpan first, TextSpan last) =>
        new(first.Offset, Math.Max(0, last.End - first.Offset), first.Line, first.Column);
}

/// <summary>A statement or expression of the syntax tree.</summary>
public interface ISyntaxNode
{
    int Offset { get; }

    int Length { get; }

    /// <summary>1-based line of the first character.</summary>
    int Line { get; }

    /// <summary>1-based column of the first character.</summary>
    int Column { get; }

    /// <summary>The nodes directly below this one, in text order.</summary>
    IEnumerable<ISyntaxNode> Children { get; }

    /// <summary>True when the character at <paramref name="offset"/> belongs to this node.</summary>
    bool IsAtPosition(int offset);
}

/// <summary>Base of the parser's nodes: keeps the span and answers the position questions.</summary>
public abstract class SyntaxNodeBase : ISyntaxNode
{
    public TextSpan Span { get; internal set; }

    public int Offset => Span.Offset;

    public int Length => Span.Length;

    public int Line => Span.Line;

    public int Column => Span.Column;

    public virtual IEnumerable<ISyntaxNode> Children => Array.Empty<ISyntaxNode>();

    public bool IsAtPosition(int offset) => Span.Contains(offset);

    /// <summary>The node printed back as ST text (one line for expressions).</summary>
    public override string ToString() => SyntaxPrinter.PrintNode(this);
}
