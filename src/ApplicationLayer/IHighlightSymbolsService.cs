/*
 * Highlights symbols in a presenter's editor according to a rename action and a source identifier.
 */
using Jalmenex.STLanguage.Application;

namespace Jalmenex.STEditor.ApplicationLayer
{
    public interface IHighlightSymbolsService
    {
        void HighlightBy(RenameSymbolAction renameAction, string sourceFieldId, IEditorPresenter presenter);
    }
}
