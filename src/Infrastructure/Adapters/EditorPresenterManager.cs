/*
 * Keeps one editor presenter per source file id in a shared collection, creating each one on
 * demand from the file's compilation unit. It routes editing, text lookup, error display,
 * navigation and simulation display to the right presenter. Calls that may open an editor go
 * through GetEditorPresenter. Simulation and text-setting calls go through GetOpenEditorPresenter
 * and need the editor to be open already. Navigation is delegated to a navigator that the two
 * mode-switch methods replace. Leaving simulation mode also clears simulation view models and
 * rolls back one undo step in every open document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommandProcessor;
using CommunityToolkit.Mvvm.Messaging;
using ICSharpCode.AvalonEdit.Document;
using Jalmenex.STEditor.ApplicationLayer;
using Jalmenex.STEditor.ApplicationLayer.BoundaryObjects;
using Jalmenex.STEditor.ApplicationLayer.Simulation;
using Jalmenex.STEditor.Editor;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
using Jalmenex.STLanguage;
using Jalmenex.STLanguage.Application.BoundaryObjects;
using Jalmenex.STLanguage.Domain;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Infrastructure.Adapters.Compilation;
using StParser;

namespace Jalmenex.STEditor.Infrastructure.Adapters;

internal class EditorPresenterManager : IEditorPresenterManager, IEditSourceCode, IGetSourceCodeFromEditor,
    ISourceCodeNavigation, IUpdateEditor, ISimulationEditor
{
    private readonly EditorPresenterCollection _presentersCollection;

    private readonly IUnitCollection _unitCollection;
    private readonly EditorPresenterFactory _editorPresenterFactory;
    private readonly ISourceDocumentRepository _sourceDocumentRepo;
    private readonly SimulationVariableViewModelFactory _simulationVariableViewModelFactory;
    private readonly ICommandProcessor _commandProcessor;
    /// <summary>
    /// Not readonly because SwitchToSimulationMode and SwitchToEditorMode replace it; until either
    /// runs, TryNavigateTo uses the navigator passed to the constructor.
    /// </summary>
    private ISourceCodeNavigator _sourceCodeNavigator;
    private readonly IMessenger _messenger;

    public EditorPresenterManager(IUnitCollection unitCollection, EditorPresenterFactory editorPresenterFactory,
        ISourceDocumentRepository sourceDocumentRepo,
        SimulationVariableViewModelFactory simulationVariableViewModelFactory,
        EditorPresenterCollection presentersCollection, ISourceCodeNavigator sourceCodeNavigator,
        ICommandProcessor commandProcessor, IMessenger messenger)
    {
        _unitCollection = unitCollection;
        _editorPresenterFactory = editorPresenterFactory;
        _sourceDocumentRepo = sourceDocumentRepo;
        _simulationVariableViewModelFactory = simulationVariableViewModelFactory;
        _presentersCollection = presentersCollection;
        _sourceCodeNavigator = sourceCodeNavigator;
        _commandProcessor = commandProcessor;
        _messenger = messenger;
    }

    /// <summary>
    /// Returns the cached presenter for the id. If there is none, it builds one, caches it and
    /// returns it, so repeated calls give the same instance until Remove drops it. Throws
    /// InvalidOperationException when the unit collection has no compilation unit for the id.
    /// </summary>
    public EditorPresenter GetEditorPresenter(string sourceFileId)
    {
        if (_presentersCollection.ContainsBySourceFileId(sourceFileId))
            return _presentersCollection.GetBySourceFileId(sourceFileId);

        var compilationUnit = _unitCollection.GetCompilationUnit(sourceFileId) ?? throw new InvalidOperationException();
        var presenter = _editorPresenterFactory.Create(compilationUnit, this);

        _presentersCollection.Add(sourceFileId, presenter);
        return presenter;
    }

    /// <summary>
    /// Lookup-only counterpart of GetEditorPresenter: it never creates a presenter and throws
    /// InvalidOperationException when the id is not in the collection.
    /// </summary>
    private EditorPresenter GetOpenEditorPresenter(string sourceFileId)
    {
        if (!_presentersCollection.ContainsBySourceFileId(sourceFileId))
            throw new InvalidOperationException();

        return _presentersCollection.GetBySourceFileId(sourceFileId);
    }

    /// <summary>
    /// Sets IsReadOnly on every presenter held in the collection at the time of the call.
    /// </summary>
    public void LockEditors()
    {
        _presentersCollection.GetAllPresenters().ForEach(item => item.EditorViewModel.IsReadOnly = true);
    }

    public void UnlockEditors()
    {
        _presentersCollection.GetAllPresenters().ForEach(item => item.EditorViewModel.IsReadOnly = false);
    }

    /// <summary>
    /// After removal, the next GetEditorPresenter call for the same id builds a fresh presenter,
    /// while calls that use GetOpenEditorPresenter throw.
    /// </summary>
    public void Remove(string sourceFileId)
    {
        _presentersCollection.Remove(sourceFileId);
    }

    public IEnumerable<string> GetOpenEditorCompilationUnitIds()
    {
        return _presentersCollection.GetAllPresenters().Select(item =>
            item.EditorViewModel.CompilationUnitId);
    }

    #region EditorPresenter update functions

    public void SetTextToEditor(string text, string sourceFileId)
    {
        var editorPresenter = GetOpenEditorPresenter(sourceFileId);
        editorPresenter.SetTextToEditor(text);
    }

    #endregion

    #region ISimulationEditor functions

    public void ShowSimulationFunctionVariableElements(
        IEnumerable<SimulatedFunctionVariableData> functionVariables,
        IEnumerable<ArrayElementTagData> arrayElementInvocations, string sourceFileId)
    {
        // Materialized once with ToList so the presenter's list and the view receive the same view
        // model instances, instead of the factory result being enumerated twice.
        var functionVariableViewModels = _simulationVariableViewModelFactory
            .CreateFunctionVariablesViewModels(functionVariables, arrayElementInvocations, sourceFileId).ToList();
        var editorPresenter = GetOpenEditorPresenter(sourceFileId);

        editorPresenter.SimulationVariablesViewModels.AddRange(functionVariableViewModels);
        // When no view is attached, the view models are still stored on the presenter, so later
        // value updates and resets reach them.
        editorPresenter.EditorView?.SwitchToSimulationMode(functionVariableViewModels);
    }

    public void ShowSimulationFbVariableElements(
        IEnumerable<SimulatedFbVariableData> functionBlockVariables,
        IEnumerable<ArrayElementTagData> arrayElementInvocations, string sourceFileId)
    {
        var fbVariableViewModels = _simulationVariableViewModelFactory
            .CreateFbVariablesViewModels(functionBlockVariables, arrayElementInvocations, sourceFileId).ToList();
        var editorPresenter = GetOpenEditorPresenter(sourceFileId);

        editorPresenter.SimulationVariablesViewModels.AddRange(fbVariableViewModels);
        editorPresenter.EditorView?.SwitchToSimulationMode(fbVariableViewModels);
    }

    /// <summary>
    /// VariableValues and VariableUniqueAttributes are parallel lists matched by index. With
    /// attributes [A, B] and values [1, 2], every view model whose attribute equals A shows 1 and
    /// every one equal to B shows 2. The attribute list must be at least as long as the value list,
    /// and an attribute with no matching view model is skipped.
    /// </summary>
    public void UpdateDisplayedVariableValues(SimulationVariablesValueData variablesData)
    {
        var editorPresenter = GetOpenEditorPresenter(variablesData.SourceFileId);

        for (var i = 0; i < variablesData.VariableValues.Count; i++)
        {
            editorPresenter.SimulationVariablesViewModels.Where(item =>
                    item.VariableUniqueAttribute.Equals(variablesData.VariableUniqueAttributes[i])).ForEach(item =>
                item.UpdateDisplayedValue(variablesData.VariableValues[i]));
        }
    }

    public void ResetDisplayedVariableValues(string sourceFileId)
    {
        var editorPresenter = GetOpenEditorPresenter(sourceFileId);
        editorPresenter.SimulationVariablesViewModels.ForEach(item => item.ResetToDefault());
    }

    public void SwitchToSimulationMode(ISwitchEditorToSimulationModeService switchEditorToSimulationModeService)
    {
        _sourceCodeNavigator = new SimulationModeSourceCodeNavigator(
            _presentersCollection, switchEditorToSimulationModeService, _unitCollection, _editorPresenterFactory,
            _commandProcessor, _messenger);
    }

    public void SwitchToEditorMode()
    {
        _sourceCodeNavigator =
            new EditorModeSourceCodeNavigator(_presentersCollection, _unitCollection, _editorPresenterFactory);

        // For each held presenter: switch the view back if one is attached, drop its simulation
        // view models, undo the latest entry on its document's undo stack, and clear the redo
        // history so that undone change cannot be redone.
        foreach (var item in _presentersCollection.GetAllPresenters())
        {
            item.EditorView?.SwitchToEditorMode();
            item.SimulationVariablesViewModels.Clear();
            item.EditorText.UndoStack.Undo();
            item.EditorText.UndoStack.ClearRedoStack();
        }
    }

    #endregion

    #region IGetSourceCodeFromEditor functions

    /// <summary>
    /// For each file, opening its editor if needed, this lets the presenter replace the given
    /// selections with value. It then writes the editor's full resulting text into the stored
    /// source document. If the repository has no document for the file, it throws after the editor
    /// text has already changed.
    /// </summary>
    public void EditSourceCode(IEnumerable<TextSelectionsInFile> selections, string value)
    {
        foreach (var item in selections)
        {
            var editorPresenter = GetEditorPresenter(item.SourceFile);
            // Built on the editor document, so AvalonEdit shifts the segment offsets as the
            // document changes during the presenter's edits.
            var textSegmentCollection = new TextSegmentCollection<TextSegment>(editorPresenter.EditorText);
            foreach (var textSegment in item.Selections.ToArray()) textSegmentCollection.Add(textSegment);

            editorPresenter.UpdateSourceCode(textSegmentCollection, value);
            var sourceDoc = _sourceDocumentRepo.LoadByFileId(item.SourceFile) ?? throw new InvalidOperationException();
            _sourceDocumentRepo.Store(sourceDoc.SetNewCode(editorPresenter.EditorText.Text));
        }
    }

    public string GetTextByLineNumber(int lineNumber, string sourceFileId)
    {
        var editorPresenter = GetEditorPresenter(sourceFileId);
        return editorPresenter.GetTextByLineNumber(lineNumber);
    }

    #endregion

    #region ISourceCodeNavigation functions

    public bool TryNavigateTo(NavigationData navigationData, string sourceFileId)
    {
        return _sourceCodeNavigator.TryNavigateTo(navigationData, sourceFileId, this);
    }

    #endregion

    #region IUpdateEditor functions

    /// <summary>
    /// Opens the editor on demand, so reporting errors for a file with no open editor creates and
    /// caches its presenter.
    /// </summary>
    public void UpdateErrors(IEnumerable<ProgramError> errors, string sourceFileId)
    {
        var editorPresenter = GetEditorPresenter(sourceFileId);
        editorPresenter.UpdateErrors(errors);
    }

    #endregion
}
