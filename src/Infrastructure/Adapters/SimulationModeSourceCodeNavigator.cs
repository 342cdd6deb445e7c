/*
 * Handles navigation requests while the editor is in simulation mode. If an editor presenter for
 * the source file already exists it just navigates; otherwise it looks up the compilation unit,
 * creates a presenter, registers it, sends the matching switch-to-simulation command, makes the
 * view read-only, switches the editor mode, resets the file's simulation errors to an empty list
 * and only then navigates.
 */
using System;
using CommandProcessor;
using CommunityToolkit.Mvvm.Messaging;
using Jalmenex.STEditor.ApplicationLayer.Simulation;
using Jalmenex.STEditor.Messages;
using Jalmenex.STLanguage.Application.BoundaryObjects;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Infrastructure.Adapters.Compilation;
using ProgramRelayFbd.Messages.Commands.ST;

namespace Jalmenex.STEditor.Infrastructure.Adapters;

public class SimulationModeSourceCodeNavigator : ISourceCodeNavigator
{
    private readonly EditorPresenterCollection _presentersCollection;
    private readonly ISwitchEditorToSimulationModeService _switchEditorToSimulationModeService;
    private readonly IUnitCollection _unitCollection;
    private readonly EditorPresenterFactory _editorPresenterFactory;
    private readonly ICommandProcessor _commandProcessor;
    private readonly IMessenger _messenger;

    public SimulationModeSourceCodeNavigator(EditorPresenterCollection presentersCollection,
        ISwitchEditorToSimulationModeService switchEditorToSimulationModeService, IUnitCollection unitCollection,
        EditorPresenterFactory editorPresenterFactory, ICommandProcessor commandProcessor,
        IMessenger messenger)
    {
        _presentersCollection = presentersCollection;
        _switchEditorToSimulationModeService = switchEditorToSimulationModeService;
        _unitCollection = unitCollection;
        _editorPresenterFactory = editorPresenterFactory;
        _commandProcessor = commandProcessor;
        _messenger = messenger;
    }

    bool ISourceCodeNavigator.TryNavigateTo(NavigationData navigationData, string sourceFileId, EditorPresenterManager editorPresenterManager)
    {
        // An already open presenter is reused, so the setup below runs only the first time a file
        // is reached.
        if (_presentersCollection.ContainsBySourceFileId(sourceFileId))
        {
            _presentersCollection.GetBySourceFileId(sourceFileId).NavigateTo(navigationData);
            return true;
        }

        return TryGetEditorPresenter(navigationData, sourceFileId, editorPresenterManager);
    }

    private bool TryGetEditorPresenter(NavigationData navigationData, string sourceFileId, EditorPresenterManager editorPresenterManager)
    {
        var unit = _unitCollection.GetCompilationUnit(sourceFileId);

        // An unknown source file id is an error rather than a failed navigation.
        if (unit == null)
        {
            throw new InvalidOperationException();
        }

        // System units get no editor presenter; returning false tells the caller navigation did
        // not happen.
        if (unit.IsSystem)
        {
            return false;
        }

        var editorPresenter =
            _editorPresenterFactory.Create(unit, editorPresenterManager);

        _presentersCollection.Add(sourceFileId, editorPresenter);

        // Only functions and function blocks have a simulation command; any other unit type
        // throws.
        switch (unit.Type)
        {
            case UnitType.Function:
                _commandProcessor.Handle(new SwitchFunctionToSimulationModeCommand(Guid.Parse(sourceFileId)));
                break;
            case UnitType.FunctionBlock:
                _commandProcessor.Handle(new SwitchFbToSimulationModeCommand(Guid.Parse(sourceFileId)));
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        editorPresenter.EditorViewModel.IsReadOnly = true;
        _switchEditorToSimulationModeService.SwitchEditorToSimulationMode(sourceFileId);

        // An empty error array is sent for this file so listeners begin its simulation with an
        // empty error list for it.
        _messenger.Send(new SimulationErrorsChangedMessage(sourceFileId, Array.Empty<StParser.ProgramError>()));

        // Navigation comes last, once the presenter is registered, read-only and in simulation
        // mode.
        editorPresenter.NavigateTo(navigationData);


        return true;
    }
}
