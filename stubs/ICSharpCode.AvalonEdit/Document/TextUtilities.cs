// Stand-in for AvalonEdit's TextUtilities: helpers over a document's text.
namespace ICSharpCode.AvalonEdit.Document;

public static class TextUtilities
{
    /// <summary>The run of spaces and tabs that starts at the offset (empty when there is none).</summary>
    public static ISegment GetWhitespaceAfter(ITextSource textSource, int offset)
    {
        ArgumentNullException.ThrowIfNull(textSource);
        var text = textSource.Text;
        ArgumentOutOfRangeException.ThrowIfNegative(offset);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(offset, text.Length);

        var end = offset;
        while (end < text.Length && text[end] is ' ' or '\t')
            end++;
        return new SimpleSegment(offset, end - offset);
    }
}
