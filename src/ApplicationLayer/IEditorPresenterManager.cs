/*
 * Removes what the manager holds for the given source file id.
 */
namespace Jalmenex.STEditor.ApplicationLayer
{
    public interface IEditorPresenterManager
    {
        void Remove(string sourceFileId);
    }
}
