/*
 * Hosted view wrapper that returns its inner editor view.
 */
namespace Jalmenex.STEditor.Infrastructure.Adapters
{
    public interface IHostedEditorView
    {
        IEditorView GetEditorView();
    }
}
