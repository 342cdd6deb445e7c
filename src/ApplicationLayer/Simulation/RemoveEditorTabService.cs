/*
 * Tears down the simulation state of one source file when its editor tab is removed. The file's
 * error display is cleared by sending an empty error set. The file's editor presenter is removed.
 * Its stored simulation environment is dropped.
 */
using System;
using CommunityToolkit.Mvvm.Messaging;
using Jalmenex.STEditor.Messages;
using Jalmenex.STLanguage.Domain.Simulation;

namespace Jalmenex.STEditor.ApplicationLayer.Simulation;

public sealed class RemoveEditorTabService {
    private readonly IEditorPresenterManager _editorPresenterManager;
    private readonly IMessenger _messenger;
    private readonly ISimulationEnvironmentRepository _simulationEnvironmentRepository;

    public RemoveEditorTabService(
        IEditorPresenterManager editorPresenterManager, IMessenger messenger,
        ISimulationEnvironmentRepository simulationEnvironmentRepository) {
        _editorPresenterManager = editorPresenterManager;
        _messenger = messenger;
        _simulationEnvironmentRepository = simulationEnvironmentRepository;
    }

    public void RemoveBySourceFileId(string sourceFileId) {
        // An empty error array is the same clearing message the reset and editor-mode services
        // send for a file.
        _messenger.Send(new SimulationErrorsChangedMessage(sourceFileId, Array.Empty<StParser.ProgramError>()));
        _editorPresenterManager.Remove(sourceFileId);
        // Remove all existing data from the simulation repository to avoid displaying potentially invalid data later.
        _simulationEnvironmentRepository.RemoveBySourceFileId(sourceFileId);
    }
}
