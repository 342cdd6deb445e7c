namespace Jalmenex.STEditor.Infrastructure.Adapters.Snippets
{
    using System;
    using ICSharpCode.AvalonEdit;
    using ICSharpCode.AvalonEdit.Document;
    using ICSharpCode.AvalonEdit.Editing;

    internal partial class DocumentationCompletionData
    {
        #region ICompletionData Members

        /// <summary>
        /// Replaces what was typed since the last marker on the line with the tag text. A typed "&lt;"
        /// or "&lt;/" belongs to the tag and is replaced too; after "///" or "&gt;" the spaces that
        /// follow the marker are kept. A blank line has no marker, so the tag goes in at the caret.
        /// </summary>
        public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
        {
            (int start, int length, int row) = _selectionRange;

            DocumentLine line = textArea.Document.GetLineByOffset(completionSegment.Offset);
            string textBeforeInLine = textArea.GetSymbolsInLineBefore(completionSegment.Offset, completionSegment.EndOffset);
            string lastKnownSymbol = GetLastKnownSymbolFrom(textBeforeInLine);

            int replaceStart = textBeforeInLine.LastIndexOf(lastKnownSymbol, StringComparison.Ordinal);
            if (lastKnownSymbol == Documentation || lastKnownSymbol == ">")
            {
                string typed = textBeforeInLine.Substring(replaceStart + lastKnownSymbol.Length);
                replaceStart += lastKnownSymbol.Length + typed.Length - typed.TrimStart().Length;
            }

            int replaceOffset = line.Offset + replaceStart;
            textArea.Document.Replace(replaceOffset, completionSegment.EndOffset - replaceOffset, Text);

            // As in SnippetCompletionData, the column is the replacement start within the line plus
            // the selection start; columns count from 1, so tag name length + 3 is just after the
            // opening tag.
            var startOffset = replaceStart + start;
            var startSelection = new TextViewPosition(line.LineNumber + row, startOffset);
            var endSelection = new TextViewPosition(line.LineNumber + row, startOffset + length);

            textArea.Selection = textArea.Selection.StartSelectionOrSetEndpoint(startSelection, endSelection);
            textArea.Caret.Position = startSelection;
        }

        #endregion
    }
}
