/*
 * Builds context menu item view models from code actions for the current source. It is given the
 * view, the navigation and selection services, and the concrete EditorPresenter.
 */
using Jalmenex.STEditor.ApplicationLayer;
using Jalmenex.STLanguage.Application;
using Jalmenex.STLanguage.Application.BoundaryObjects;
using System.Collections.Generic;

namespace Jalmenex.STEditor.Infrastructure.Adapters.ContextMenu
{
    public interface IMenuItemViewModelFactory
    {
        IEnumerable<MenuItemViewModel> CreateMenuItems(
            string currentSource,
            IEnumerable<CodeAction> codeActions,
            IEditorView editorView,
            ICodeNavigationService codeNavigationService,
            ISourceCodeSelectionService sourceCodeSelectionService,
            EditorPresenter editorPresenter);
    }
}
