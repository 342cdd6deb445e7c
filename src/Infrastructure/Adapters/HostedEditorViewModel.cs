/*
 * View model that only bundles the editor presenter and its errors list view model, taking both
 * through the constructor and exposing them as read-only properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Jalmenex.STEditor.Editor.Errors;

namespace Jalmenex.STEditor.Infrastructure.Adapters;

internal class HostedEditorViewModel : ObservableRecipient
{
    public HostedEditorViewModel(EditorPresenter editorPresenter, ErrorsListViewModel errorsListViewModel)
    {
        EditorPresenter = editorPresenter;
        ErrorsListViewModel = errorsListViewModel;
    }

    public EditorPresenter EditorPresenter { get; }

    public ErrorsListViewModel ErrorsListViewModel { get; }
}
