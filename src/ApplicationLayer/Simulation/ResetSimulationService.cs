/*
 * Resets the simulation of one source file to its starting state. Reset loads the compiled unit
 * and picks the function path or the function block path from its type. Each path clears the
 * file's displayed errors and loads its simulation environment. It then returns every variable of
 * the matching kind to its default and releases any fixed value. Finally it refreshes the
 * displayed values and resets the environment itself. An unknown file id throws ArgumentException,
 * any other unit type throws ArgumentOutOfRangeException, and a missing environment throws
 * InvalidOperationException.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using Jalmenex.STEditor.Messages;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Domain.Simulation;

namespace Jalmenex.STEditor.ApplicationLayer.Simulation;

internal sealed class ResetSimulationService {
    private readonly IUnitRepository _unitRepository;
    private readonly ISimulationEnvironmentRepository _simulationEnvironmentRepository;
    private readonly ISimulationEditor _simulationEditor;
    private readonly IMessenger _messenger;

    public ResetSimulationService(IUnitRepository unitRepository,
        ISimulationEnvironmentRepository simulationEnvironmentRepository, ISimulationEditor simulationEditor, IMessenger messenger) {
        _unitRepository = unitRepository;
        _simulationEnvironmentRepository = simulationEnvironmentRepository;
        _simulationEditor = simulationEditor;
        _messenger = messenger;
    }

    public void Reset(string sourceFileId) {
        var unit = _unitRepository.LoadBySourceFileId(sourceFileId) ?? throw new ArgumentException(sourceFileId);

        switch (unit.Type) {
            case UnitType.Function:
                ResetFunction(sourceFileId);
                break;
            case UnitType.FunctionBlock:
                ResetFunctionBlock(sourceFileId);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void ResetFunction(string sourceFileId) {
        ClearDisplayedErrors(sourceFileId);
        var environment = _simulationEnvironmentRepository.LoadBySourceFileId(sourceFileId) ?? throw new InvalidOperationException();
        // ToArray makes the argument an array, and the array's element type picks the
        // function-variable overload of ResetVariablesToDefault.
        ResetVariablesToDefault(environment.LoadAllFunctionVariables().ToArray());
        _simulationEditor.ResetDisplayedVariableValues(sourceFileId);
        environment.Reset();
    }

    /// <summary>
    /// Clearing only the value would leave a user-fixed variable pinned, so the fixed flag is
    /// cleared as well.
    /// </summary>
    private static void ResetVariablesToDefault(BaseSimulationFunctionVariable[] variables) {
        foreach (var variable in variables) {
            variable.ResetValueToDefault();
            variable.UnfixValue();
        }
    }

    private void ResetFunctionBlock(string sourceFileId) {
        ClearDisplayedErrors(sourceFileId);
        var environment = _simulationEnvironmentRepository.LoadBySourceFileId(sourceFileId) ?? throw new InvalidOperationException();
        ResetVariablesToDefault(environment.LoadAllFbVariables().ToArray());
        _simulationEditor.ResetDisplayedVariableValues(sourceFileId);
        environment.Reset();
    }

    /// <summary>
    /// These are the same steps as the function overload. The two differ only in the variable type
    /// they accept.
    /// </summary>
    private static void ResetVariablesToDefault(BaseSimulationFunctionBlockVariable[] variables) {
        foreach (var variable in variables) {
            variable.ResetValueToDefault();
            variable.UnfixValue();
        }
    }

    /// <summary>
    /// Sending an empty error list for the file is how the displayed errors are cleared.
    /// </summary>
    private void ClearDisplayedErrors(string sourceFileId) {
        _messenger.Send(new SimulationErrorsChangedMessage(sourceFileId, Array.Empty<StParser.ProgramError>()));
    }
}
