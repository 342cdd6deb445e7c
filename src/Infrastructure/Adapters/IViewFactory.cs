/*
 * Internal factory that creates a hosted editor view from its view model and presenter.
 */
namespace Jalmenex.STEditor.Infrastructure.Adapters
{
    internal interface IViewFactory
    {
        IHostedEditorView CreateEditorView(HostedEditorViewModel viewModel, EditorPresenter editorPresenter);
    }
}
