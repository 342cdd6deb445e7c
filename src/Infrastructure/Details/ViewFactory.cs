using Jalmenex.STEditor.Infrastructure.Adapters;

namespace Jalmenex.STEditor.Infrastructure.Details
{
  internal class ViewFactory : IViewFactory
  {
    /// <summary>
    /// The presenter gets its editor view before the view gets its data context, because the
    /// context menu binding reads EditorPresenter.MenuItems, which needs the view.
    /// </summary>
    public IHostedEditorView CreateEditorView(HostedEditorViewModel viewModel, EditorPresenter editorPresenter)
    {
      var view = new HostedEditorView();
      editorPresenter.EditorView = view.GetEditorView();
      view.DataContext = viewModel;
      return view;
    }
  }
}
