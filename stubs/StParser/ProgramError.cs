// Stand-in for the ST parser library: one error found in a source file, with its place in the text.
namespace StParser;

/// <summary>
/// An error at a place in a source file. Line and column are 1-based like the editor's; line 0 means
/// the error has no place in the text. Two errors are equal when all six values are.
/// </summary>
public sealed class ProgramError : IEquatable<ProgramError>
{
    public ProgramError(int offset, int line, int column, int length, string message, string sourceFileId)
    {
        Offset = offset;
        Line = line;
        Column = column;
        Length = length;
        Message = message;
        SourceFileId = sourceFileId;
    }

    public int Offset { get; }

    public int Line { get; }

    public int Column { get; }

    public int Length { get; }

    public string Message { get; }

    public string SourceFileId { get; }

    public bool Equals(ProgramError? other) =>
        other is not null && Offset == other.Offset && Line == other.Line && Column == other.Column
        && Length == other.Length && Message == other.Message && SourceFileId == other.SourceFileId;

    public override bool Equals(object? obj) => Equals(obj as ProgramError);

    public override int GetHashCode() => HashCode.Combine(Offset, Line, Column, Length, Message, SourceFileId);

    /// <summary>One readable line, e.g. "(12,5): Undeclared variable 'x' [file 3f2a...]".</summary>
    public override string ToString() =>
        Line > 0 ? $"({Line},{Column}): {Message} [{SourceFileId}]" : $"{Message} [{SourceFileId}]";
}
