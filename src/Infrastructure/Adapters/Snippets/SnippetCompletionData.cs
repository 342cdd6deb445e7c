/*
 * Completion entry that replaces the typed word with a snippet of one or more rows and then
 * selects part of it. Complete first measures how much text before the caret to replace, then pads
 * every row after the first so it lines up under the replacement start, inserts the text, and
 * moves the caret and selection to the stored range. Tabs before the caret widen that padding, and
 * the selection row picks which inserted line gets it.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using Jalmenex.STLanguage.SourceModel.Snippets;
using System;
using System.Linq;
using System.Text;
using System.Windows.Media;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Snippets;

public class SnippetCompletionData : ICompletionData
{
    private readonly SelectionRange _selectionRange;
    private readonly string[] _snippet;

    public SnippetCompletionData(string text, object description, ImageSource image, SelectionRange selectionRange, string[] snippet, string content = null)
    {
        Text = text;
        // Without separate display content, the list shows the inserted text.
        Content = content ?? text;
        Description = description;
        Image = image;
        _selectionRange = selectionRange;
        _snippet = snippet;
    }

    public ImageSource Image { get; }
    public string Text { get; }
    public object Content { get; }
    public object Description { get; }
    /// <summary>
    /// Every entry has the same fixed priority.
    /// </summary>
    public double Priority => 1;

    public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
    {
        (int start, int length, int row) = _selectionRange;

        (int offset, int length) replaceOffset;
        DocumentLine line = textArea.Document.GetLineByOffset(completionSegment.Offset);
        int lineStart = line.Offset;

        // Reads replaceOffset, so it is called only after CalculateReplaceOffset has set it. Each
        // tab counts as one character in the column and adds three more spaces: replacement start
        // at column 5 with one tab gives 5 + 3 = 8 spaces.
        int GetIdentForSnippet(int tabulationChars)
        {
            const int tabulationFactor = 3;
            return replaceOffset.offset - lineStart + (tabulationChars * tabulationFactor);
        }

        int TabulationsOnLine()
        {
            int tabCount = 0;
            // Counts only tabs between the line start and the completion start, not the whole
            // line.
            for (int i = lineStart; i < completionSegment.Offset; i++)
            {
                if (textArea.Document.Text[i] == '\t')
                    tabCount++;
            }
            return tabCount;
        }

        var tabInLine = TabulationsOnLine();
        replaceOffset = CalculateReplaceOffset(textArea, completionSegment);
        var identation = GetIdentForSnippet(tabInLine);

        // The replacement covers the typed word found before the caret, not just the completion
        // segment.
        textArea.Document.Replace(replaceOffset.offset, replaceOffset.length, GetSnippetWithPadding(identation), OffsetChangeMappingType.CharacterReplace);

        // Column inside the line: the replacement start relative to the line start on the first
        // row, or the padding of a later row, plus the selection start. Line and row are combined
        // because the snippet may span rows.
        var startOffset = (row == 0 ? replaceOffset.offset  - line.Offset : identation) + start;
        var startSelection = new TextViewPosition(line.LineNumber + row, startOffset);
        var endSelection = new TextViewPosition(line.LineNumber + row, startOffset + length);

        textArea.Selection = textArea.Selection.StartSelectionOrSetEndpoint(startSelection, endSelection);
        textArea.Caret.Position = startSelection;
    }

    private (int offset, int length) CalculateReplaceOffset(TextArea textArea, ISegment completionSegment)
    {
        // The count returned by these helpers is taken as the length of typed text ending at the
        // segment end, matched against the snippet's first row.
        var stringLenght = textArea
            .GetSymbolsInLineBefore(' ', completionSegment.Offset, completionSegment.EndOffset)
            .FindStartIndexOf(_snippet[0]);

        return (offset: completionSegment.EndOffset - stringLenght, length: stringLenght);
    }

    /// <summary>
    /// The first row is unpadded because it goes where the typed word was; for rows {"IF x THEN",
    /// "END_IF"} and padding 4, the result is "IF x THEN", a newline, then "    END_IF".
    /// </summary>
    private string GetSnippetWithPadding(int identation)
    {
        var builder = new StringBuilder();
        builder.Append(_snippet[0]);
        for (int i = 1; i < _snippet.Length; i++)
        {
            builder.AppendLine();
            builder.Append(string.Empty.PadLeft(identation));
            builder.Append(_snippet[i]);
        }
        return builder.ToString();
    }
}
