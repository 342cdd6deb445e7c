/*
 * Supplies code-completion entries, as AvalonEdit completion data, for the syntax node under the
 * caret within a compilation unit.
 */
using ICSharpCode.AvalonEdit.CodeCompletion;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.SyntaxTree;
using System.Collections.Generic;

namespace Jalmenex.STEditor.ApplicationLayer
{
    public interface ISnippetsProvider
    {
        IEnumerable<ICompletionData> GetSnippets(SyntaxNode nodeUnderCaret, ICompilationUnit unit);
    }
}
