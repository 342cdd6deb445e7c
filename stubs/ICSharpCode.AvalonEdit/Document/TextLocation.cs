// Stand-in for AvalonEdit's TextLocation: a 1-based line and column in a document.
namespace ICSharpCode.AvalonEdit.Document;

public readonly struct TextLocation : IEquatable<TextLocation>
{
    public TextLocation(int line, int column)
    {
        Line = line;
        Column = column;
    }

    public int Line { get; }

    public int Column { get; }

    /// <summary>True for the default value, which names no place in a document.</summary>
    public bool IsEmpty => Line <= 0 && Column <= 0;

    public bool Equals(TextLocation other) => Line == other.Line && Column == other.Column;

    public override bool Equals(object? obj) => obj is TextLocation other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Line, Column);

    public override string ToString() => $"(Line {Line}, Col {Column})";
}
