// Stand-in for AvalonEdit's ISegment: a range of a document given by offset and length.
namespace ICSharpCode.AvalonEdit.Document;

public interface ISegment
{
    int Offset { get; }

    int Length { get; }

    /// <summary>The offset just after the segment (Offset + Length).</summary>
    int EndOffset { get; }
}

/// <summary>A fixed segment, as returned by TextUtilities.</summary>
internal readonly record struct SimpleSegment(int Offset, int Length) : ISegment
{
    public int EndOffset => Offset + Length;
}
