/*
 * Opens a snippet completion window in an AvalonEdit text area. It takes the completion entries,
 * the typed text, the full source, the caret offset, the node under the caret and a statement
 * text-search service.
 */
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Editing;
using Jalmenex.STLanguage.Domain.Snippets;
using Jalmenex.STLanguage.SyntaxTree;
using System.Collections.Generic;

namespace Jalmenex.STEditor.Infrastructure.Adapters
{
    public interface IShowSnippetsWindow
    {
        void Show(
            IEnumerable<ICompletionData> snippets, 
            string newText, 
            string sourceCode, 
            int caretOffset, 
            SyntaxNode nodeUnderCaret, 
            TextArea textArea, 
            IFindTextInStatementService findTextInStatementService);
    }
}
