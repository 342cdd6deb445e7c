/*
 * Editor view operations: clipboard and selection commands, access to the current AvalonEdit text
 * area, and switching between editing and simulation mode, the latter with variable view models.
 */
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
using System.Collections.Generic;

namespace Jalmenex.STEditor.Infrastructure.Adapters
{
    public interface IEditorView
    {
        void Copy();

        void Paste();

        void Cut();

        void Delete();

        void SelectAll();

        ICSharpCode.AvalonEdit.Editing.TextArea GetCurrentTextArea();

        void SwitchToEditorMode();

        void SwitchToSimulationMode(IReadOnlyCollection<BaseVariableViewModel> viewModels);
    }
}
