/*
 * Internal navigation attempt that reports through its bool result whether it reached the target.
 */
using Jalmenex.STLanguage.Application.BoundaryObjects;

namespace Jalmenex.STEditor.ApplicationLayer
{
    internal interface ISourceCodeNavigation
    {
        bool TryNavigateTo(NavigationData navigationData, string sourceFileId);
    }
}
