using System;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace Jalmenex.STEditor.Infrastructure;

/// <summary>
/// Reads the text typed before the caret, for the snippet window and the snippets it inserts.
/// </summary>
internal static class TextAreaExtensions
{
    /// <summary>
    /// Gives the text of the line that holds offset, from the line start up to endOffset; an end
    /// past the line end stops at the line end.
    /// </summary>
    public static string GetSymbolsInLineBefore(this TextArea textArea, int offset, int endOffset)
    {
        TextDocument document = textArea.Document!;
        DocumentLine line = document.GetLineByOffset(Math.Min(offset, document.TextLength));
        int end = Math.Clamp(endOffset, line.Offset, line.EndOffset);
        return document.GetText(line.Offset, end - line.Offset);
    }

    /// <summary>
    /// Same text, but only what follows the last separator; without a separator the whole text.
    /// </summary>
    public static string GetSymbolsInLineBefore(this TextArea textArea, char separator, int offset, int endOffset)
    {
        string symbols = textArea.GetSymbolsInLineBefore(offset, endOffset);
        return symbols.Substring(symbols.LastIndexOf(separator) + 1);
    }

    /// <summary>
    /// Gives the length of the longest end of the typed text that starts the snippet line, ignoring
    /// case, e.g. 3 for "x := FUN" and "FUNCTION"; 0 when no end matches.
    /// </summary>
    public static int FindStartIndexOf(this string typed, string snippetFirstLine)
    {
        for (int length = Math.Min(typed.Length, snippetFirstLine.Length); length > 0; length--)
        {
            if (snippetFirstLine.StartsWith(typed.Substring(typed.Length - length), StringComparison.OrdinalIgnoreCase))
            {
                return length;
            }
        }

        return 0;
    }
}
