/*
 * Binds one compilation unit's source text to an AvalonEdit document and to the view model the
 * editor view reads. Each text change is handed to the source-code-changed handler, and the text
 * view is redrawn once that handler finishes. Changes to the undo stack are reported to the output
 * adapter. A multi-edit session starts in SelectCodeSegments, which blocks undo and redo, and ends
 * when the view model's command invokes MultiEditCompleted, which pushes the new text to the
 * linked selections. Context menu items are rebuilt on every read from the code actions at the
 * caret.
 */
using ICSharpCode.AvalonEdit.Document;
using TextViewPosition = ICSharpCode.AvalonEdit.TextViewPosition;
using StParser;
using Jalmenex.STEditor.ApplicationLayer;
using Jalmenex.STEditor.Editor;
using Jalmenex.STEditor.ApplicationLayer.BoundaryObjects;
using Jalmenex.STEditor.Editor.Behaviors;
using Jalmenex.STEditor.Editor.Multiedit;
using Jalmenex.STEditor.Infrastructure.Adapters.ContextMenu;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Jalmenex.STLanguage.Domain;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Infrastructure.Adapters;
using Jalmenex.STLanguage.Infrastructure.Adapters.Compilation;
using CommandProcessor;
using CommunityToolkit.Mvvm.Input;
using DomainTemplates;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
using Jalmenex.STLanguage.Application;
using Jalmenex.STLanguage.Application.BoundaryObjects;
using Jalmenex.STLanguage.Application.Testing.Domain.BoundaryObjects;
using ProgramRelayFbd.Messages.Commands;
using Jalmenex.STLanguage.Domain.Snippets;
using StParser.Statements;
using StParser.Expressions;
using Jalmenex.STLanguage.SyntaxTree;

using Jalmenex.STLanguage.Domain.Testing.Simulation;

namespace Jalmenex.STEditor.Infrastructure.Adapters;

public sealed class EditorPresenter : IEditorPresenter
{
    private readonly CompilationModule _compilationModule;
    private readonly ICodeNavigationService _codeNavigationService;
    private readonly ISourceCodeSelectionService _sourceCodeSelectionService;
    private readonly IShowSnippetsWindow _showSnippetsWindow;
    private readonly IEditSourceCodeSelectionsService _sourceEditService;
    private readonly IMenuItemViewModelFactory _menuItemViewModelFactory;
    /// <summary>
    /// Selections in other files that belong to the current multi-edit session. They are held until
    /// MultiEditCompleted applies the edit, then reset to empty.
    /// </summary>
    private IEnumerable<TextSelectionsInFile> _linkedSegmentsForMultiEdit;
    private readonly SourceCodeChangedEventHandler _sourceCodeChangedEventHandler;
    private readonly IOutputAdapter _outputAdapter;
    private readonly ICommandProcessor _logicCommandProcessor;
    /// <summary>
    /// True for the length of a multi-edit session. While it is set, Undo and Redo do nothing.
    /// </summary>
    private bool _isParsingPaused;


    public EditorPresenter(CompilationUnit unit,
        CompilationModule compilationModule,
        IEditSourceCodeSelectionsService sourceEditService,
        IMenuItemViewModelFactory menuItemViewModelFactory, ICodeNavigationService codeNavigationService,
        ISourceCodeSelectionService sourceCodeSelectionService, IShowSnippetsWindow showSnippetsWindow, ISnippetsProvider snippetsProvider, ICommandProcessor logicCommandProcessor, IOutputAdapter outputAdapter, IDomainEventHandler<CompilationUnitUpdatedEvent> compilationUnitUpdatedEventHandler, ISourceDocumentRepository sourceDocumentRepo, ITaskDelayService delayService)
    {
        _linkedSegmentsForMultiEdit = Enumerable.Empty<TextSelectionsInFile>();
        _compilationModule = compilationModule;
        _sourceEditService = sourceEditService;
        _menuItemViewModelFactory = menuItemViewModelFactory;
        _codeNavigationService = codeNavigationService;
        _sourceCodeSelectionService = sourceCodeSelectionService;
        _showSnippetsWindow = showSnippetsWindow;
        _outputAdapter = outputAdapter;
        _logicCommandProcessor = logicCommandProcessor;
        // The handler is given this presenter, so it can call back into it, for example to update
        // errors or show snippets.
        _sourceCodeChangedEventHandler = new SourceCodeChangedEventHandler(compilationModule, snippetsProvider, this, compilationUnitUpdatedEventHandler, sourceDocumentRepo, delayService);
        // The relay command hands MultiEditCompleted to the view model, which invokes it when a
        // multi-edit session ends.
        EditorViewModel = new EditorViewModel(unit.SourceFileId, new RelayCommand<MultieditCompletedParameter>(MultiEditCompleted), unit.Errors);
        SimulationVariablesViewModels = new List<BaseVariableViewModel>();

        var document = sourceDocumentRepo.LoadByFileId(unit.SourceFileId);

        var text = document?.Code;

        // A missing document, or one whose code is null, stops construction, so EditorText is
        // never built from null text.
        if(text is null)
            throw new InvalidOperationException();

        EditorText = new TextDocument(text);
        // Subscribing only after the document is built means the initial text raises no change
        // event.
        EditorText.Changed += OnEditorTextChanged;

        EditorText.UndoStack.PropertyChanged += OnUndoStackPropertyChanged;
    }

    public TextDocument EditorText { get; }

    public EditorViewModel EditorViewModel { get; }

    public bool IsUpdateInProgress { get; private set; }
    
    public IEditorView EditorView { get; set; }

    /// <summary>
    /// Returns a new collection on every read, so the items always reflect the current caret and
    /// selections. Throws while no view is attached.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<MenuItemViewModel> MenuItems
    {
        get
        {
            IEnumerable<CodeAction> SelectActions()
            {
                var actions = _compilationModule.GetActionsForUnit(
                    EditorViewModel.CompilationUnitId, EditorViewModel.CaretPosition, 0);

                // While multi-edit selections exist, the caret's code actions are dropped, so the
                // menu holds only the default text actions.
                if (EditorViewModel.MultiEditSelections.Any())
                    return Enumerable.Empty<CodeAction>();

                return actions;
            }

            if (EditorView is null)
                throw new InvalidOperationException();

            return new System.Collections.ObjectModel.ObservableCollection<MenuItemViewModel>(_menuItemViewModelFactory.CreateMenuItems(
                EditorViewModel.CompilationUnitId, SelectActions(), EditorView, _codeNavigationService, _sourceCodeSelectionService,this));
        }
    }

    public List<BaseVariableViewModel> SimulationVariablesViewModels { get; }

    internal void Undo()
    {
        if (_isParsingPaused)
            return;

        EditorText.UndoStack.Undo();
    }

    internal void Redo()
    {
        if (_isParsingPaused)
            return;

        EditorText.UndoStack.Redo();
    }

    public void UpdateSourceCode(TextSegmentCollection<TextSegment> segments, string value)
    {
        // BeginUpdate and EndUpdate make the replacements one AvalonEdit update and one undo
        // group. IsUpdateInProgress stays true only while they run.
        IsUpdateInProgress = true;
        EditorText.BeginUpdate();
        // Every segment receives the same replacement value.
        foreach (var segment in segments)
            EditorText.Replace(segment, value);
        EditorText.EndUpdate();
        IsUpdateInProgress = false;
    }

    /// <summary>
    /// AvalonEdit line numbers start at 1, and GetLineByNumber throws for a number outside the
    /// document.
    /// </summary>
    public string GetTextByLineNumber(int lineNumber) => EditorText.GetText(EditorText.GetLineByNumber(lineNumber));

    public void UpdateErrors(IEnumerable<ProgramError> errors) => EditorViewModel.Errors = errors.ToList();

    public void ShowSnippets(IEnumerable<ICSharpCode.AvalonEdit.CodeCompletion.ICompletionData> snippets, string newText, string sourceCode, int caretOffset, SyntaxNode nodeUnderCaret)
    {
        // The finder service is chosen from the type of the node's inner node, not from the
        // wrapping node itself.
        var findTextInStatementService = CreateFindTextInStatementServiceBy(nodeUnderCaret.InnerNode);
        _showSnippetsWindow.Show(snippets, newText, sourceCode, caretOffset, nodeUnderCaret, EditorView.GetCurrentTextArea(), findTextInStatementService);
    }

    public void SelectCodeSegments(IEnumerable<TextSegment> segments, IEnumerable<TextSelectionsInFile> otherFilesSegments)
    {
        var textSegments = segments.ToList();

        // An empty list starts no session: parsing is not paused and the previous linked
        // selections are kept.
        if (!textSegments.Any())
            return;

        _isParsingPaused = true;
        _linkedSegmentsForMultiEdit = otherFilesSegments;
        EditorViewModel.MultiEditSelections = new System.Collections.ObjectModel.ObservableCollection<TextSegment>(textSegments);
    }

    public void NavigateTo(NavigationData navigationData)
    {
        // The selection runs from the start position to the end position, and the view is sent to
        // the end location, so the caret lands at the end of the selection.
        var endSelection = new TextLocation(navigationData.EndSelectionLineNumber,
                                          navigationData.EndSelectionColumnNumber);
        var selection = new SelectionPosition(new TextViewPosition(navigationData.StartSelectionLineNumber,
                                                                   navigationData.StartSelectionColumnNumber),
                                                                   new TextViewPosition
                                                                   (
                                                                       endSelection
                                                                   ));

        EditorViewModel.TextSelection = selection;
        EditorViewModel.NavigateToLocation = endSelection;
    }

    public void SetTextToEditor(string text)
    {
        // Detaching the handler around the assignment keeps text set from outside from being
        // passed to the source-code-changed handler.
        EditorText.Changed -= OnEditorTextChanged;
        EditorText.Text = text;
        EditorText.Changed += OnEditorTextChanged;
    }

    /// <summary>
    /// This is an async void event handler, so a fault cannot reach the caller. Any exception is
    /// turned into a warning command instead.
    /// </summary>
    private async void OnEditorTextChanged(object sender, DocumentChangeEventArgs e)
    {
        try
        {
            await OnEditorTextChanged(e);
        }
        catch (Exception exception)
        {
            _logicCommandProcessor.Handle(DisplayWarningCommand.FromUnhandledException(exception));
        }
    }

    private async Task OnEditorTextChanged(DocumentChangeEventArgs e)
    {
        // The handler gets the full document text together with the inserted text and its offset.
        await _sourceCodeChangedEventHandler.Handle(new SourceCodeChangedEventArgs(EditorText.Text, EditorViewModel.CompilationUnitId, e.InsertedText.Text, e.Offset));
        // Redraw runs only after the handler's await completes, so rendering reflects its results.
        // It is skipped when no view is attached.
        EditorView?.GetCurrentTextArea().TextView.Redraw();

    }

    private void OnUndoStackPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        _outputAdapter.NotifyOnUndoRedoChanged(EditorViewModel.CompilationUnitId, EditorText.UndoStack.CanUndo, EditorText.UndoStack.CanRedo);
    }

    private void MultiEditCompleted(MultieditCompletedParameter param)
    {
        // Selections are cleared and parsing resumes even when the text did not change.
        EditorViewModel.MultiEditSelections.Clear();
        _isParsingPaused = false;

        if (!param.HasChanged)
            return;

        // An entry for this unit with no segments is appended, so this file is passed to the edit
        // service alongside the linked files.
        _sourceEditService.UpdateSelectionsWithValue(_linkedSegmentsForMultiEdit.Append(new TextSelectionsInFile(Enumerable.Empty<TextSegment>(), EditorViewModel.CompilationUnitId)), param.NewText);
        _linkedSegmentsForMultiEdit = Enumerable.Empty<TextSelectionsInFile>();
    }

    private static IFindTextInStatementService CreateFindTextInStatementServiceBy(ISyntaxNode statementUnderCaret)
    {
        // Patterns are tried in order and the first match wins. Invocation and dot-access nodes
        // share one finder, the two documentation statement kinds each have their own, and any
        // other node falls back to the default finder.
        return statementUnderCaret switch 
        {
            DocumentationLineStatement => new FindTextInDocumentationLineStatementService(),

            InvalidDocumentationStatement => new FindTextInInvalidDocumentationStatementService(),

            IdentifierInvocationStatement or
            InvalidAssignmentByDotStatement or
            IdentifierVariableAccessByDotExpression or
            IdentifierArrayVariableAccessByDotExpression or
            InvalidAccessByDotExpression => new FindTextInIdentifierInvocationStatementService(),

            _ => new DefaultFindTextInStatementService()
        };
    }
}
