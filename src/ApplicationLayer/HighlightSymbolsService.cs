/*
 * Highlights every occurrence of a symbol being renamed, both in the active editor and in other
 * source files, but only if no function or function block unit among the symbols fails its
 * password check. Each symbol is first checked through the command processor. The first failed
 * check ends the call with nothing highlighted. Otherwise the symbols are split by whether they
 * belong to the active file, turned into text segments, and passed to the presenter in one call.
 */
using System.Linq;
using CommandProcessor;
using ICSharpCode.AvalonEdit.Document;
using Jalmenex.STEditor.Editor;
using Jalmenex.STLanguage.Application;
using Jalmenex.STLanguage.Domain.SyntaxTree.Symbols;
using ProgramRelayFbd.Messages.Commands.ST;
using ProgramRelayFbd.Messages.CommandResults.ST;
using StParser;

namespace Jalmenex.STEditor.ApplicationLayer
{
    public class HighlightSymbolsService : IHighlightSymbolsService
    {
        private readonly ICommandProcessor _logicCommandProcessor;

        public HighlightSymbolsService(ICommandProcessor logicCommandProcessor)
        {
            _logicCommandProcessor = logicCommandProcessor;
        }
    
        public void HighlightBy(RenameSymbolAction renameAction, string sourceFieldId, IEditorPresenter presenter)
        {
            // Materialized once because the list is walked twice: once for the password checks and
            // again for the grouping.
            var elementsToRename = renameAction.ElementsToRename.ToArray();
            foreach (var symbol in elementsToRename)
            {
                // Only function block and function declarations are checked; any other symbol gets
                // null and is never blocked.
                var checkPasswordResult = symbol switch
                {
                    FunctionBlockDeclarationSymbol fbSymbol => (CheckProgramElementPasswordResult)_logicCommandProcessor.Handle(new CheckFunctionBlockPasswordCommand(Guid.Parse(fbSymbol.ParentSourceFileId))),
                    FunctionDeclarationSymbol functionSymbol => (CheckProgramElementPasswordResult)_logicCommandProcessor.Handle(new CheckFunctionPasswordCommand(Guid.Parse(functionSymbol.ParentSourceFileId))),
                    _ => null
                };

                // A null result matches no pattern, so only an explicit IsPasswordCorrect of false
                // aborts the whole highlight.
                if (checkPasswordResult is { IsPasswordCorrect: false })
                {
                    /* Access sent to be highlighted symbols which are in units which are protected by a password */
                    return;
                }
            }

            // The boolean key gives at most two groups: symbols in the active file (true) and all
            // the rest (false).
            var groupsByIsInActiveFile = elementsToRename.GroupBy(e => e.ParentSourceFileId == sourceFieldId).ToList();
            
            var selectionsInActiveEditor = groupsByIsInActiveFile.Where(e => e.Key).SelectMany(e => e).Select(SegmentFromSymbol);
            // Symbols in other files are regrouped by their file id, so each file gets exactly one
            // TextSelectionsInFile.
            var selectionsInOtherEditors = groupsByIsInActiveFile.Where(g => !g.Key).SelectMany(g => g)
                .GroupBy(s => s.ParentSourceFileId)
                .Select(g => new TextSelectionsInFile(g.Select(SegmentFromSymbol), g.Key));
            presenter.SelectCodeSegments(selectionsInActiveEditor, selectionsInOtherEditors);
        }

        private static TextSegment SegmentFromSymbol(ISymbol symbol)
        {
            // EndOffset is derived from the other two, e.g. Offset 10 and Length 4 give a segment
            // from 10 to 14.
            return new TextSegment
            {
                StartOffset = symbol.Offset,
                Length = symbol.Length,
                EndOffset = symbol.Offset + symbol.Length
            };
        }
    }
}
