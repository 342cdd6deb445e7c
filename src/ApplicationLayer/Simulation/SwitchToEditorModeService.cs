/*
 * Leaves simulation mode for all open editors. Errors shown for each open compilation unit are
 * cleared. The editor switches back to editing, and then every stored simulation environment is
 * removed.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using Jalmenex.STEditor.Messages;
using Jalmenex.STLanguage.Domain.Simulation;

namespace Jalmenex.STEditor.ApplicationLayer.Simulation;

public sealed class SwitchToEditorModeService {
    private readonly ISimulationEditor _simulationEditor;
    private readonly ISimulationEnvironmentRepository _simulationEnvironmentRepository;
    private readonly IMessenger _messenger;

    public SwitchToEditorModeService(ISimulationEditor simulationEditor,
        ISimulationEnvironmentRepository simulationEnvironmentRepository, IMessenger messenger) {
        _simulationEditor = simulationEditor;
        _simulationEnvironmentRepository = simulationEnvironmentRepository;
        _messenger = messenger;
    }

    public void SetEditorMode() {
        // The ids are copied into a list once, so the set of files whose errors are cleared is
        // fixed before any message is sent.
        var sourceFileIds = _simulationEditor.GetOpenEditorCompilationUnitIds().ToList();

        foreach (var sourceFileId in sourceFileIds) {
            ClearDisplayedErrors(sourceFileId);
        }
        
        _simulationEditor.SwitchToEditorMode();
        // Clear drops the environments of all files, not just the open ones.
        _simulationEnvironmentRepository.Clear();
    }
    
    private void ClearDisplayedErrors(string sourceFileId) {
        _messenger.Send(new SimulationErrorsChangedMessage(sourceFileId, Array.Empty<StParser.ProgramError>()));
    }
}
