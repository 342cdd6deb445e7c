/*
 * Contract between application logic and one editor view. It exposes the AvalonEdit document and
 * an update-in-progress flag. It takes navigation requests, error lists, and snippet popups
 * together with the edit context that triggered them. It also takes selection highlights, split
 * into segments of this document and segments in other files.
 */
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using Jalmenex.STEditor.Editor;
using Jalmenex.STLanguage.Application.BoundaryObjects;
using Jalmenex.STLanguage.SyntaxTree;
using StParser;
using System.Collections.Generic;

namespace Jalmenex.STEditor.ApplicationLayer
{
    public interface IEditorPresenter
    {
        TextDocument EditorText { get; }

        bool IsUpdateInProgress { get; }

        void NavigateTo(NavigationData navigationData);
        void UpdateErrors(IEnumerable<ProgramError> errors);
        void ShowSnippets(IEnumerable<ICompletionData> snippets, string newText, string sourceCode, int caretOffset, SyntaxNode nodeUnderCaret);
        void SelectCodeSegments(
            IEnumerable<TextSegment> localSegments,
            IEnumerable<TextSelectionsInFile> otherFilesSegments);
    }
}
