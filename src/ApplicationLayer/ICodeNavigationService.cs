/*
 * Navigation contract with two methods: one targets a source file given its caller, the other
 * moves within an already opened editor.
 */
using Jalmenex.STLanguage.Application.BoundaryObjects;

namespace Jalmenex.STEditor.ApplicationLayer
{
    public interface ICodeNavigationService
    {
        void NavigateTo(NavigationData navigationData, string targetSourceFile, string callerSourceFile);

        void NavigateInOpenedEditor(NavigationData navigationData, string targetSourceFileId);
    }
}
