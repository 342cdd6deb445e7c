/*
 * Turns the code actions found at the caret into context menu entries, then appends the standard
 * clipboard and selection commands. Go-to-definition and rename actions become top-level items.
 * Every go-to-usage action becomes a child of a single usage submenu, labelled with the text of
 * its source line. Action types not matched by the switch are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using Jalmenex.STEditor.ApplicationLayer;
using Jalmenex.STEditor.Editor;
using Jalmenex.STEditor.Infrastructure.Adapters;
using Jalmenex.STEditor.Infrastructure.Adapters.ContextMenu;
using Jalmenex.STEditor.Properties;
using Jalmenex.STLanguage.Application;
using Jalmenex.STLanguage.Application.BoundaryObjects;
using Jalmenex.STLanguage.SourceModel.CodeActions;

namespace Jalmenex.STEditor.Infrastructure.Details.ContextMenu;

public class MenuItemViewModelFactory : IMenuItemViewModelFactory
{
    private readonly IHighlightSymbolsService _highlightSymbolsService;

    public MenuItemViewModelFactory(IHighlightSymbolsService highlightSymbolsService)
    {
        _highlightSymbolsService = highlightSymbolsService;
    }

    public IEnumerable<MenuItemViewModel> CreateMenuItems(string currentSource,
        IEnumerable<CodeAction> codeActions, IEditorView editorView, ICodeNavigationService codeNavigationService,
        ISourceCodeSelectionService sourceCodeSelectionService, EditorPresenter editorPresenter)
    {
        var menuItems = new List<MenuItemViewModel>();
        var gotoUsageActions = new List<MenuItemViewModel>();

        foreach (var action in codeActions)
        {
            switch (action)
            {
                case GotoDefinitionAction gotoAction:
                    menuItems.Add(new MenuItemViewModel(() => codeNavigationService.NavigateTo(
                        NavigationData.WhenCaretCoincideToSelectionEnd(gotoAction.Line, gotoAction.Column, gotoAction.Line, gotoAction.Column + gotoAction.Length),
                        gotoAction.SourceFile, currentSource), Resources.GotoDefinition, null, Resources.GoToDefinitionImage)
                    );
                    break;
                case GotoUsageAction gotoUsageAction:
                {
                    // The line text is looked up when the menu is built, not when the item is
                    // clicked, so each usage costs one lookup every time the menu opens.
                    var context = new ContextSourceViewModel(sourceCodeSelectionService.SelectLineFromTextLocation(gotoUsageAction.Line, gotoUsageAction.SourceFile, currentSource));
                    gotoUsageActions.Add(
                        new MenuItemViewModel(() => codeNavigationService.NavigateTo(
                            NavigationData.WhenCaretCoincideToSelectionEnd(gotoUsageAction.Line, gotoUsageAction.Column, gotoUsageAction.Line, gotoUsageAction.Column + gotoUsageAction.Length),
                            gotoUsageAction.SourceFile, currentSource),
                            context, null, null));
                    break;
                }
                case RenameSymbolAction renameAction:
                    menuItems.Add(new MenuItemViewModel(() => _highlightSymbolsService.HighlightBy(renameAction, currentSource,editorPresenter), Resources.RenameIdentifier, null,Resources.Rename));
                    break;
            }
        }

        // The parent item's own action does nothing; only its children navigate.
        if (gotoUsageActions.Any())
            menuItems.Add(new MenuItemViewModel(() => { },Resources.GotoUsage,gotoUsageActions,Resources.GoToUsages ));


        // The separator is added only when at least one code action item exists. A menu without
        // code actions starts directly with Copy.
        if (menuItems.Count > 0)
            menuItems.Add(MenuItemViewModel.AsSeparator());

        menuItems.AddRange(CreateDefaultTextActions(editorView));

        return menuItems;
    }

    /// <summary>
    /// The order is fixed, with separators grouping clipboard commands, Delete and Select All.
    /// Select All is the only item without an icon.
    /// </summary>
    private static IEnumerable<MenuItemViewModel> CreateDefaultTextActions(IEditorView editorView)
    {
        yield return new MenuItemViewModel(editorView.Copy, Resources.Copy, null, Resources.Copy_16);
        yield return new MenuItemViewModel(editorView.Paste, Resources.Paste, null, Resources.Paste_16);
        yield return new MenuItemViewModel(editorView.Cut, Resources.Cut, null, Resources.Cut_16);
        yield return MenuItemViewModel.AsSeparator();
        yield return new MenuItemViewModel(editorView.Delete, Resources.Delete, null, Resources.Delete_16);
        yield return MenuItemViewModel.AsSeparator();
        yield return new MenuItemViewModel(editorView.SelectAll, Resources.SelectAll, null, null);
    }
}
