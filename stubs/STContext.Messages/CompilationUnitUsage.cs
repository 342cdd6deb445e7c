// Stand-in for the host's ST-context message library: one place where a unit is used.
namespace STContext.Messages;

/// <summary>
/// A usage of a unit inside the unit <see cref="UnitUId"/>: <see cref="Length"/> characters from the
/// 0-based column <see cref="LinePosition"/> of line <see cref="LineNumber"/>, whose text is <see cref="TextLine"/>.
/// </summary>
public sealed class CompilationUnitUsage
{
    public CompilationUnitUsage(Guid unitUId, int lineNumber, int linePosition, int length, string textLine)
    {
        UnitUId = unitUId;
        LineNumber = lineNumber;
        LinePosition = linePosition;
        Length = length;
        TextLine = textLine;
    }

    public Guid UnitUId { get; }

    public int LineNumber { get; }

    public int LinePosition { get; }

    public int Length { get; }

    public string TextLine { get; }
}
