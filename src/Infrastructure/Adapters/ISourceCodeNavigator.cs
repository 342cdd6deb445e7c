/*
 * Public interface whose navigation member is internal and takes the concrete
 * EditorPresenterManager, so it can be called only where internals are visible.
 */
using Jalmenex.STLanguage.Application.BoundaryObjects;

namespace Jalmenex.STEditor.Infrastructure.Adapters
{
    public interface ISourceCodeNavigator
    {
        internal bool TryNavigateTo(NavigationData navigationData, string sourceFileId, EditorPresenterManager editorPresenterManager);
    }
}
