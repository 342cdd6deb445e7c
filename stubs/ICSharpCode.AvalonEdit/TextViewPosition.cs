// Stand-in for AvalonEdit's TextViewPosition: a caret or selection position given by 1-based line and column.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit;

public readonly struct TextViewPosition : IEquatable<TextViewPosition>
{
    public TextViewPosition(int line, int column)
    {
        Line = line;
        Column = column;
    }

    public TextViewPosition(TextLocation location) : this(location.Line, location.Column)
    {
    }

    public int Line { get; }

    public int Column { get; }

    public TextLocation Location => new(Line, Column);

    /// <summary>
    /// Compares only line and column, unlike AvalonEdit, whose equality also includes the visual
    /// column and the end-of-line flag.
    /// </summary>
    public bool Equals(TextViewPosition other) => Line == other.Line && Column == other.Column;

    public override bool Equals(object? obj) => obj is TextViewPosition other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Line, Column);

    public static bool operator ==(TextViewPosition left, TextViewPosition right) => left.Equals(right);

    public static bool operator !=(TextViewPosition left, TextViewPosition right) => !left.Equals(right);

    public override string ToString() => $"[TextViewPosition Line={Line} Column={Column}]";
}
