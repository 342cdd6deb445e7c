// Stand-in for AvalonEdit's DefaultIndentationStrategy: a line takes the leading whitespace of the line before it.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Indentation;

public class DefaultIndentationStrategy : IIndentationStrategy
{
    /// <summary>
    /// Replaces the line's leading spaces and tabs with those of the previous line; the first line is left alone.
    /// </summary>
    public virtual void IndentLine(TextDocument document, DocumentLine line)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentNullException.ThrowIfNull(line);

        var previousLine = line.PreviousLine;
        if (previousLine is null)
            return;

        var indentation = document.GetText(TextUtilities.GetWhitespaceAfter(document, previousLine.Offset));
        var currentIndentation = TextUtilities.GetWhitespaceAfter(document, line.Offset);
        document.Replace(currentIndentation.Offset, currentIndentation.Length, indentation,
            OffsetChangeMappingType.RemoveAndInsert);
    }
}
