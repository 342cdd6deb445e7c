// Stand-in for the ST language library: what the language side tells the host, implemented by the editor.
using Jalmenex.STLanguage.Application.BoundaryObjects;

namespace Jalmenex.STLanguage.Application;

public interface IOutputAdapter
{
    void NotifyOnUndoRedoChanged(string unitUniqueId, bool canUndo, bool canRedo);

    void RequestNavigationToFunction(string targetSourceUniqueId, NavigationData navigationData);

    void RequestNavigationToFunctionBlock(string targetSourceUniqueId, NavigationData navigationData);

    void NotifyOnFunctionChanged(FunctionData functionData);

    void NotifyOnFunctionBlockChanged(FunctionBlockData functionBlockData);

    void NotifyOnSourceCodeChanged(string sourceCode, string sourceFileId);
}
