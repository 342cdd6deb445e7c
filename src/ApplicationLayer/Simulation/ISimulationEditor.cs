/*
 * Editor-side contract for simulation. It lists open unit ids, replaces a file's text, and shows
 * variable elements for a function or a function block together with array element references. It
 * also updates or resets displayed values and toggles between simulation and editing mode.
 */
using Jalmenex.STEditor.ApplicationLayer.BoundaryObjects;
using System.Collections.Generic;

namespace Jalmenex.STEditor.ApplicationLayer.Simulation
{
    public interface ISimulationEditor
    {
        IEnumerable<string> GetOpenEditorCompilationUnitIds();

        void SetTextToEditor(string text, string sourceFileId);

        void ShowSimulationFunctionVariableElements(
            IEnumerable<SimulatedFunctionVariableData> functionVariables,
            IEnumerable<ArrayElementTagData> arrayElementInvocations,
            string sourceFileId);

        void ShowSimulationFbVariableElements(
            IEnumerable<SimulatedFbVariableData> functionBlockVariables,
            IEnumerable<ArrayElementTagData> arrayElementInvocations,
            string sourceFileId);

        /// <summary>
        /// The batch carries its own source file id, so this method takes no separate id parameter.
        /// </summary>
        void UpdateDisplayedVariableValues(SimulationVariablesValueData variablesData);

        void ResetDisplayedVariableValues(string sourceFileId);

        void SwitchToSimulationMode(ISwitchEditorToSimulationModeService switchEditorToSimulationModeService);

        void SwitchToEditorMode();
    }
}
