/*
 * Opens at most one snippet completion window at a time for a text area. The text before the caret
 * goes through the find-text service, and a null result opens nothing. Otherwise a window is built
 * with the Snippets theme and its matching item selected, and it is shown only if its list has
 * items. Closing the window clears the field, so the next call can open a new one.
 */
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Editing;
using Jalmenex.STEditor.Infrastructure.Adapters;
using Jalmenex.STLanguage.Domain.Snippets;
using Jalmenex.STLanguage.SyntaxTree;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Jalmenex.STEditor.Infrastructure.Details.Snippets
{
    public class ShowSnippetsWindow : IShowSnippetsWindow
    {
        private CompletionWindowExtended? _completionWindow;

        public void Show(IEnumerable<ICompletionData> snippets, string newText, string sourceCode, int caretOffset, SyntaxNode? nodeUnderCaret, TextArea textArea, IFindTextInStatementService findTextInStatementService)
        {
            if (_completionWindow != null)
            {
                return;
            }

            var symbolsBefore = textArea.GetSymbolsInLineBefore(caretOffset + 1, caretOffset + 1);
            var textBefore = findTextInStatementService.FindBy(symbolsBefore);
            if (textBefore != null)
            {
                _completionWindow = new CompletionWindowExtended(textArea, snippets, findTextInStatementService)
                {
                    CompletionList =
                    {
                        IsFiltering = textBefore != "///"
                    }
                };
                _completionWindow.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("STEditor;component/themes/Snippets.xaml", UriKind.Relative) });
                _completionWindow.SelectItems();
                if (_completionWindow.HasItems)
                {
                    _completionWindow.Closed += (_, _) => _completionWindow = null;
                    _completionWindow.Show();
                }
                else
                {
                    _completionWindow = null;
                }
            }
        }
    }
}
