/*
 * Switches the editor for a given source file id into simulation mode.
 */
namespace Jalmenex.STEditor.ApplicationLayer.Simulation
{
    public interface ISwitchEditorToSimulationModeService
    {
        void SwitchEditorToSimulationMode(string sourceFileId);
    }
}
