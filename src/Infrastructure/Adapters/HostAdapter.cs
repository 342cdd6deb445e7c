/*
 * Receives editor and simulation commands, dispatches each one by its runtime type to a private
 * handler, and translates between the message types and the compilation, editor, navigation and
 * simulation services. The constructor stores the injected collaborators and builds several
 * services itself, all sharing the same unit repository, presenter manager and messenger. Most
 * handlers convert string unit ids back to Guids for their results, and many turn exceptions into
 * ErrorResult values instead of letting them escape. The create-function and add-units paths
 * subscribe to domain events only for the length of one call. Because the class also supplies
 * user-friendly file names, each editor's error list gets this adapter as its name service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommandProcessor;
using DomainTemplates;
using DomainTemplates.Specifications;
using Jalmenex.STEditor.ApplicationLayer;
using Jalmenex.STEditor.ApplicationLayer.BoundaryObjects;
using Jalmenex.STEditor.ApplicationLayer.Simulation.Results;
using Jalmenex.STEditor.Infrastructure.Adapters;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation;
using Jalmenex.STEditor.SourceModel;
using Jalmenex.STLanguage.Application;
using Jalmenex.STLanguage.Application.BoundaryObjects;
using Jalmenex.STLanguage.Application.Compilation;
using Jalmenex.STLanguage.Application.Simulation;
using Jalmenex.STLanguage.Domain;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Infrastructure.Adapters;
using Jalmenex.STLanguage.Infrastructure.Adapters.Compilation;
using StParser;
using STContext.Messages;
using STContext.Messages.CommandResults;
using STContext.Messages.Commands;
using STContext.Messages.Events;
using Jalmenex.STEditor.Editor.Errors;
using UserSourceDocument = Jalmenex.STLanguage.Domain.UserSourceDocument;
using NavigationData = Jalmenex.STLanguage.Application.BoundaryObjects.NavigationData;

namespace Jalmenex.STEditor.Infrastructure.Adapters
{
    /// <summary>
    /// Command entry point for the host and the name lookup service handed to error list view
    /// models.
    /// </summary>
    internal class HostAdapter : BaseCommandProcessor, IHost, ISourceFileUserNameService
    {

        private readonly IEventAggregator _eventAggregator;
        private readonly IViewFactory _viewFactory;
        private readonly ICompilationModule _compilationModule;
        private readonly ICodeNavigationService _codeNavigationService;
        private readonly CommunityToolkit.Mvvm.Messaging.IMessenger _messenger;

        private readonly EditorPresenterManager _editorPresenterManager;

        private readonly SourceDocumentRepository _sourceDocumentRepo;

        private readonly OpenSourceFileEditorService _openSourceFileEditorService;
        private readonly FindUnitUsagesService _findUnitUsagesService;
        private readonly RemoveCompilationUnitService _removeStElementService;

        /// <summary>
        /// One update handler is shared by unit creation, removal and the event subscription in
        /// HandleCreateFunction, so unit updates go through the same validation and output path.
        /// </summary>
        private readonly CompilationUnitUpdatedEventHandler _unitUpdatedEventHandler;

        private readonly VerifyUnitBeforeExportingService _verifyUnitBeforeExporting;

        private readonly IUnitRepository _unitRepository;

        /// <summary>
        /// Used only to build the per-call added-unit event handlers in HandleAddUnitsCommand.
        /// </summary>
        private readonly IProgramBuilder _programBuilder;
        private readonly SimulationManager _simulationManager;
        /// <summary>
        /// Passed to every error list view model so simulation errors can be shown next to
        /// compilation errors.
        /// </summary>
        private readonly SimulationErrorCollection _simulationErrorCollection;
        private readonly SimulateFunctionBlockService _simulateFunctionBlockService;
        private readonly SimulateFunctionService _simulateFunctionService;

        public HostAdapter(IEventAggregator eventAggregator,
            IViewFactory viewFactory,
            EditorPresenterManager editorPresenterManager,
            IOutputAdapter outputAdapter,
            ICompilationModule compilationModule,
            CompilationUnitsRepository unitRepository,
            CommunityToolkit.Mvvm.Messaging.IMessenger messenger,
            SourceDocumentRepository sourceDocumentRepo, IEventStore eventStore,
            ITaskDelayService delayService,
            IProgramBuilder programBuilder,
            SimulationManager simulationManager,
            SimulationErrorCollection simulationErrorCollection,
            SimulateFunctionBlockService simulateFunctionBlockService,
            SimulateFunctionService simulateFunctionService) : base()
        {
            _eventAggregator = eventAggregator;
            _viewFactory = viewFactory;
            _editorPresenterManager = editorPresenterManager;
            _compilationModule = compilationModule;
            _messenger = messenger;
            _sourceDocumentRepo = sourceDocumentRepo;
            _programBuilder = programBuilder;
            _simulationManager = simulationManager;
            _simulationErrorCollection = simulationErrorCollection;
            _simulateFunctionBlockService = simulateFunctionBlockService;
            _simulateFunctionService = simulateFunctionService;

            _unitRepository = unitRepository;

            // These services are built here rather than injected, and they share the injected
            // repository and presenter manager with the rest of the adapter.
            _codeNavigationService = new CodeNavigationService(outputAdapter, editorPresenterManager, unitRepository);
            _removeStElementService = new RemoveCompilationUnitService(_compilationModule, _editorPresenterManager, _messenger, sourceDocumentRepo);
            _openSourceFileEditorService = new OpenSourceFileEditorService(unitRepository, eventAggregator);

            _findUnitUsagesService = new FindUnitUsagesService(unitRepository, editorPresenterManager);

            // An updated unit is checked against both a valid function declaration and a unit name
            // that is unique among the units in the repository.
            var uniqueUnitNameSpecification = new UniqueUnitNameSpecification(_unitRepository);
            _unitUpdatedEventHandler = new CompilationUnitUpdatedEventHandler(
                outputAdapter,
                editorPresenterManager,
                messenger,
                unitRepository,
                sourceDocumentRepo,
                eventStore,
                new AndSpecification<CompilationUnit>(new FunctionDeclarationValidSpecification(), uniqueUnitNameSpecification),
                _unitRepository,
                delayService);

            _verifyUnitBeforeExporting = new VerifyUnitBeforeExportingService(unitRepository);
        }

        /// <summary>
        /// Patterns are tested from top to bottom. An unknown command type is not thrown: it comes
        /// back as an ErrorResult wrapping a NotSupportedException whose message is the command's
        /// type name.
        /// </summary>
        protected override CommandResult HandleCommand(Command command)
        {
            return command switch
            {
                CreateFunctionCommand c => HandleCreateFunction(c),
                CreateFunctionBlockCommand c => HandleCreateFunctionBlock(c),
                InitializeProgramCommand c => HandleInitializeProgram(c),
                OpenFunctionCommand c => HandleOpenFunction(c),
                OpenFunctionBlockCommand c => HandleOpenFunctionBlock(c),
                BeginObserveFunctionUsagesCommand c => HandleBeginObserveFunctionUsages(c),
                BeginObserveFunctionBlockUsagesCommand c => HandleBeginObserveFunctionBlockUsages(c),
                GetFunctionUsagesCommand c => HandleGetFunctionUsages(c),
                GetFunctionBlockUsagesCommand c => HandleGetFunctionBlockUsages(c),
                ShowFunctionUsageCommand c => HandleShowFunctionUsage(c),
                ShowFunctionBlockUsageCommand c => HandleShowFunctionBlockUsage(c),
                RemoveFunctionCommand c => HandleRemoveFunction(c),
                RemoveFunctionBlockCommand c => HandleRemoveFunctionBlock(c),
                SimulateFunctionCommand c => HandleSimulateFunction(c),
                SimulateFunctionBlockCommand c => HandleSimulateFunctionBlock(c),
                SwitchToSimulationModeCommand => HandleSwitchToSimulationMode(),
                MakeSimulationStepCommand c => HandleMakeSimulationStep(c),
                SwitchToEditorModeCommand => HandleSwitchToEditorMode(),
                CompileProgramCommand c => HandleCompileProgramCommand(c),
                UndoCommand c => HandleUndo(c),
                RedoCommand c => HandleRedo(c),
                NavigateCommand c => HandleNavigateCommand(c),
                VerifyCompilationUnitBeforeExportingCommand c => HandleVerifyCompilationUnitBeforeExporting(c),
                AddUnitsCommand c => HandleAddUnitsCommand(c),
                LockEditorsCommand => HandleLockEditorsCommand(),
                UnlockEditorsCommand => HandleUnlockEditorsCommand(),
                ResetSimulationCommand c => HandleResetSimulation(c),
                _ => new ErrorResult(new NotSupportedException(command.GetType().ToString()))
            };
        }

        private CommandResult HandleUnlockEditorsCommand()
        {
            _editorPresenterManager.UnlockEditors();
            return SuccessfulResult.Instance;
        }

        private CommandResult HandleLockEditorsCommand()
        {
            _editorPresenterManager.LockEditors();
            return SuccessfulResult.Instance;
        }

        /// <summary>
        /// The verifier works on string ids and reports failing units as strings, and each one is
        /// parsed back into a Guid for the result.
        /// </summary>
        private CommandResult HandleVerifyCompilationUnitBeforeExporting(VerifyCompilationUnitBeforeExportingCommand command)
        {
            var errorFiles = _verifyUnitBeforeExporting.Verify(command.SourceFileId.ToString()).ErrorUnitIds;
            return new VerifyCompilationUnitBeforeExportingResult(errorFiles.Select(Guid.Parse));
        }

        /// <summary>
        /// The usage's line position is shifted by one, and the selection covers Length characters
        /// on that line with the caret at its end. For example, LinePosition 4 and Length 3 select
        /// columns 5 to 8.
        /// </summary>
        private CommandResult HandleShowFunctionUsage(ShowFunctionUsageCommand showFunctionUsageCommand)
        {
            CompilationUnitUsage foundUsage = showFunctionUsageCommand.Usage;
            string enclosingFunctionFileId = foundUsage.UnitUId.ToString();

            _codeNavigationService.NavigateInOpenedEditor(
                NavigationData.WhenCaretCoincideToSelectionEnd(
                    foundUsage.LineNumber,
                    foundUsage.LinePosition + 1,
                    foundUsage.LineNumber,
                    foundUsage.LinePosition + 1 + foundUsage.Length),
                enclosingFunctionFileId);
            return SuccessfulResult.Instance;
        }

        /// <summary>
        /// Uses the same position arithmetic as HandleShowFunctionUsage, applied to a usage inside
        /// a function block.
        /// </summary>
        private CommandResult HandleShowFunctionBlockUsage(ShowFunctionBlockUsageCommand showFunctionBlockUsageCommand)
        {
            CompilationUnitUsage foundUsage = showFunctionBlockUsageCommand.Usage;
            string enclosingFunctionBlockFileId = foundUsage.UnitUId.ToString();

            _codeNavigationService.NavigateInOpenedEditor(
                NavigationData.WhenCaretCoincideToSelectionEnd(
                    foundUsage.LineNumber,
                    foundUsage.LinePosition + 1,
                    foundUsage.LineNumber,
                    foundUsage.LinePosition + 1 + foundUsage.Length),
                enclosingFunctionBlockFileId);
            return SuccessfulResult.Instance;
        }

        /// <summary>
        /// Symbols and TextLines are paired by index, so TextLines must hold at least as many
        /// entries as Symbols. Select is deferred, so the translation runs only when the result is
        /// enumerated. A UnitNotFoundException is not caught here, unlike in
        /// HandleGetFunctionUsages.
        /// </summary>
        private CommandResult HandleBeginObserveFunctionUsages(BeginObserveFunctionUsagesCommand beginObserveFunctionUsagesCommand)
        {
            string functionFileId = beginObserveFunctionUsagesCommand.FunctionId.ToString();
            UnitInvocationData invocationData = _findUnitUsagesService.FindFunctionUsages(functionFileId);
            return new GetUnitUsagesResult(invocationData.Symbols
                .Select((t, i) => Translator.To(t, invocationData.TextLines[i])));
        }

        /// <summary>
        /// Follows the same index pairing and deferred translation as
        /// HandleBeginObserveFunctionUsages, for a function block.
        /// </summary>
        private CommandResult HandleBeginObserveFunctionBlockUsages(BeginObserveFunctionBlockUsagesCommand beginObserveFunctionBlockUsagesCommand)
        {
            string functionBlockFileId = beginObserveFunctionBlockUsagesCommand.FunctionBlockId.ToString();
            UnitInvocationData invocationData = _findUnitUsagesService.FindFunctionBlockUsages(functionBlockFileId);
            return new GetUnitUsagesResult(invocationData.Symbols
                .Select((t, i) => Translator.To(t, invocationData.TextLines[i])));
        }

        /// <summary>
        /// An unknown function id gives an empty usage list instead of an error.
        /// </summary>
        private GetUnitUsagesResult HandleGetFunctionUsages(GetFunctionUsagesCommand getFunctionUsagesCommand)
        {
            string unitFileId = getFunctionUsagesCommand.FunctionId.ToString();
            try
            {
                UnitInvocationData invocationData = _findUnitUsagesService.FindFunctionUsages(unitFileId);
                return new GetUnitUsagesResult(invocationData.Symbols
                    .Select((t, i) => Translator.To(t, invocationData.TextLines[i])));
            }
            catch (UnitNotFoundException)
            {
                // Covers only a failure thrown while finding usages. Errors from the deferred
                // translation happen later, during enumeration, and are not caught here.
                return new GetUnitUsagesResult(Enumerable.Empty<CompilationUnitUsage>());
            }
        }

        /// <summary>
        /// An unknown function block id gives an empty usage list instead of an error.
        /// </summary>
        private GetUnitUsagesResult HandleGetFunctionBlockUsages(GetFunctionBlockUsagesCommand getFunctionBlockUsagesCommand)
        {
            string unitFileId = getFunctionBlockUsagesCommand.FunctionBlockId.ToString();
            try
            {
                UnitInvocationData invocationData = _findUnitUsagesService.FindFunctionBlockUsages(unitFileId);
                return new GetUnitUsagesResult(invocationData.Symbols
                    .Select((t, i) => Translator.To(t, invocationData.TextLines[i])));
            }
            catch (UnitNotFoundException)
            {
                return new GetUnitUsagesResult(Enumerable.Empty<CompilationUnitUsage>());
            }
        }

        /// <summary>
        /// The compiled networks are returned only when there are no errors at all. Otherwise every
        /// error is joined into one exception message.
        /// </summary>
        private CommandResult HandleCompileProgramCommand(CompileProgramCommand command)
        {
            CompilationResult compilationResult = _compilationModule.CompileProgram();

            if (!compilationResult.Errors.Any())
            {
                return new CompileProgramResult(compilationResult.CompiledNetworks.Select(Translator.To));
            }

            // Aggregate has no seed, which is safe here because the list is known to be non-empty.
            // For example, errors "A" and "B" give the message "A\nB".
            return new ErrorResult(new Exception(compilationResult.Errors
                .Select(e => e.ToString())
                .Aggregate((p, c) => p + "\n" + c)));
        }

        /// <summary>
        /// Any failure from the simulation service becomes an ErrorResult. On success, the stack
        /// returned by the service is copied into an array and tagged with the function id.
        /// </summary>
        private CommandResult? HandleSimulateFunction(SimulateFunctionCommand command)
        {
            try
            {
                var response = _simulateFunctionService.Simulate(
                    new SimulateFunctionRequest(command.Stack, command.FunctionId.ToString(),
                        command.CurrentTime, command.CurrentDateTime));

                return new SimulateFunctionResult(command.FunctionId, response.Stack.ToArray());
            }
            catch (Exception e)
            {
                return new ErrorResult(e);
            }
        }

        /// <summary>
        /// Only the variables from the response are returned, together with an empty uint array.
        /// </summary>
        private CommandResult? HandleSimulateFunctionBlock(SimulateFunctionBlockCommand command)
        {
            try
            {
                var response = _simulateFunctionBlockService
                    .Simulate(new SimulateFunctionBlockRequest(command.Variables, command.TemplateFunctionBlockId.ToString(),
                        command.InstanceId, command.CurrentTime, command.CurrentDateTime));

                return new SimulateFunctionBlockResult(response.Variables, Array.Empty<uint>());
            }
            catch (Exception e)
            {
                return new ErrorResult(e);
            }
        }

        /// <summary>
        /// The specific catch must come before the general one. It maps the failure to the
        /// offending unit by parsing the exception's SourceFileId as a Guid.
        /// </summary>
        private CommandResult HandleSwitchToSimulationMode()
        {
            try
            {
                _simulationManager.SwitchToSimulationMode();
                return SuccessfulResult.Instance;
            }
            catch (ApplicationLayer.Simulation.Exceptions.SwitchToSimulationModeException e)
            {
                return new SwitchToSimulationModeErrorResult(Guid.Parse(e.SourceFileId), e);
            }
            catch (Exception e)
            {
                return new ErrorResult(e);
            }
        }

        /// <summary>
        /// Each application-layer step result is mapped to a message result. The two
        /// MakeSimulationStepErrorResult types share a name, so both are fully qualified. An
        /// unexpected result type throws inside the try and so also ends up as an ErrorResult.
        /// </summary>
        private CommandResult HandleMakeSimulationStep(MakeSimulationStepCommand command)
        {
            try
            {
                var result = _simulationManager.MakeSimulationStep(command.SourceFileId, command.CurrentTime, command.CurrentDateTime);
                return result switch
                {
                    ApplicationLayer.Simulation.Results.MakeSimulationStepErrorResult _ => new STContext.Messages.CommandResults.MakeSimulationStepErrorResult(),
                    MakeSimulationStepResultWithException rwe => new ErrorResult(rwe.Exception),
                    MakeSimulationStepSuccessfulResult _ => SuccessfulResult.Instance,
                    _ => throw new ArgumentOutOfRangeException(nameof(result))
                };
            }
            catch (Exception e)
            {
                return new ErrorResult(e);
            }
        }

        /// <summary>
        /// Unlike the other simulation handlers, this one catches nothing, so exceptions propagate
        /// to the caller.
        /// </summary>
        private CommandResult HandleResetSimulation(ResetSimulationCommand command)
        {
            _simulationManager.ResetSimulation(command.SourceFileId.ToString());
            return SuccessfulResult.Instance;
        }

        private CommandResult HandleSwitchToEditorMode()
        {
            _simulationManager.SwitchToEditorMode();
            return SuccessfulResult.Instance;
        }

        /// <summary>
        /// The shared update handler is passed to the removal service. Any failure is returned as
        /// an ErrorResult.
        /// </summary>
        private CommandResult HandleRemoveFunction(RemoveFunctionCommand removeFunctionCommand)
        {
            try
            {
                _removeStElementService.RemoveElementById(removeFunctionCommand.FunctionId.ToString(), _unitUpdatedEventHandler);
                return SuccessfulResult.Instance;
            }
            catch (Exception e)
            {
                return new ErrorResult(e);
            }
        }

        /// <summary>
        /// Unlike HandleRemoveFunction, this handler has no try block, so a failure propagates.
        /// </summary>
        private CommandResult HandleRemoveFunctionBlock(RemoveFunctionBlockCommand removeFunctionBlockCommand)
        {
            _removeStElementService.RemoveElementById(removeFunctionBlockCommand.FunctionBlockId.ToString(), _unitUpdatedEventHandler);
            return SuccessfulResult.Instance;
        }

        /// <summary>
        /// View creation is deferred into a callback in the editor data, and the open service
        /// decides whether to call it. The caret is placed at the selection start, whereas usage
        /// navigation places it at the end.
        /// </summary>
        private CommandResult HandleOpenFunction(OpenFunctionCommand openFunctionCommand)
        {
            string functionFileId = openFunctionCommand.FunctionId.ToString();

            var editorPresenter = _editorPresenterManager.GetEditorPresenter(functionFileId);
            IHostedEditorView? hostedEditorView = null;

            // The lambda assigns the captured local, so hostedEditorView is set only if the
            // service calls the callback before OpenFunctionEditor returns.
            OpenSourceFileEditorData openSourceFileEditorData =
                new OpenSourceFileEditorData(functionFileId,
                    () => { hostedEditorView = CreateHostedEditorView(functionFileId, editorPresenter); }, editorPresenter,
                    NavigationData.WhenCaretCoincideToSelectionStart(openFunctionCommand.StartSelectionLineNumber,
                        openFunctionCommand.StartSelectionColumnNumber, openFunctionCommand.EndSelectionLineNumber,
                        openFunctionCommand.EndSelectionColumnNumber));

            try
            {
                _openSourceFileEditorService.OpenFunctionEditor(openSourceFileEditorData);
            }
            catch (Exception e)
            {
                return new ErrorResult(e);
            }

            // This throw sits outside the try, so an open that never created a view raises
            // InvalidOperationException instead of returning an ErrorResult.
            return new OpenFunctionResult(openFunctionCommand.FunctionId, hostedEditorView ?? throw new InvalidOperationException());
        }

        /// <summary>
        /// Mirrors HandleOpenFunction, using the function block editor path and the same deferred
        /// view creation.
        /// </summary>
        private CommandResult HandleOpenFunctionBlock(OpenFunctionBlockCommand openFunctionBlockCommand)
        {
            string functionBlockFileId = openFunctionBlockCommand.FunctionBlockId.ToString();

            var editorPresenter = _editorPresenterManager.GetEditorPresenter(functionBlockFileId);
            IHostedEditorView? hostedEditorView = null;

            OpenSourceFileEditorData openSourceFileEditorData =
                new OpenSourceFileEditorData(functionBlockFileId,
                    () => { hostedEditorView = CreateHostedEditorView(functionBlockFileId, editorPresenter); }, editorPresenter,
                    NavigationData.WhenCaretCoincideToSelectionStart(openFunctionBlockCommand.StartSelectionLineNumber,
                        openFunctionBlockCommand.StartSelectionColumnNumber, openFunctionBlockCommand.EndSelectionLineNumber,
                        openFunctionBlockCommand.EndSelectionColumnNumber));

            try
            {
                _openSourceFileEditorService.OpenFunctionBlockEditor(openSourceFileEditorData);
            }
            catch (Exception e)
            {
                return new ErrorResult(e);
            }

            // As for functions, the view must have been created by the callback during the open
            // call, or an InvalidOperationException is thrown.
            return new OpenFunctionBlockResult(openFunctionBlockCommand.FunctionBlockId, hostedEditorView ?? throw new InvalidOperationException());
        }

        /// <summary>
        /// The user ids are converted to strings once and reused by index, so the source documents
        /// and the later invocation lookup use identical ids.
        /// </summary>
        private CommandResult HandleInitializeProgram(InitializeProgramCommand command)
        {
            List<string> functionIds = command.Functions.Select(f => f.SourceFileId.ToString()).ToList();
            List<string> functionBlockIds = command.FunctionBlocks.Select(fb => fb.SourceFileId.ToString()).ToList();

            IEnumerable<UserSourceDocument> functions = command.Functions
                .Select((f, i) => new UserSourceDocument(f.Document.SourceCode, functionIds[i], f.Document.Name));

            IEnumerable<UserSourceDocument> functionBlocks = command.FunctionBlocks
                .Select((f, i) => new UserSourceDocument(f.Document.SourceCode, functionBlockIds[i], f.Document.Name));

            // System units get a fresh Guid on every initialisation. They are not part of allIds,
            // so they get no invocation entry in the result.
            IEnumerable<UserSourceDocument> systemFunctions = command.SystemFunctions
                .Select(item => new UserSourceDocument(item.SourceCode, Guid.NewGuid().ToString(), item.Name));

            IEnumerable<UserSourceDocument> systemFunctionBlocks = command.SystemFunctionBlocks
                .Select(item => new UserSourceDocument(item.SourceCode, Guid.NewGuid().ToString(), item.Name));

            // This sequence is lazy, so LoadNestedInvokedUnits runs only when the result is
            // enumerated, which can happen only after InitialiseBySources has loaded the units.
            var allIds = functionIds.Concat(functionBlockIds);

            var response = _compilationModule.InitialiseBySources(functions, functionBlocks, systemFunctions, systemFunctionBlocks);

            // The response's id, documentation and pin lists are parallel: entry i of each
            // describes the same unit. The template list is always empty.
            return new InitializeProgramResult(
                allIds.Select(item => new CompilationUnitWithInvocations(Guid.Parse(item), _unitRepository.LoadNestedInvokedUnits(item).Select(u => Guid.Parse(u.SourceFileId)))),
                response.FunctionSourceFileIds.Select((id, i) => Translator.To(id, response.FunctionDocumentations[i], response.FunctionPins[i])),
                response.FunctionBlockSourceFileIds.Select((id, i) => Translator.To(id, response.FunctionBlockDocumentations[i], response.FunctionBlockPins[i])),
                Enumerable.Empty<FunctionBlockTemplate>());
        }

        /// <summary>
        /// A new Guid becomes the unit id, and a default function is added under it.
        /// </summary>
        private CreateFunctionResult HandleCreateFunction(CreateFunctionCommand command)
        {
            var fileId = Guid.NewGuid();
            string unitUniqueId = fileId.ToString();

            // The subscription lasts until the method returns, so CompilationUnitUpdatedEvent
            // raised while the function is being added reaches the shared update handler.
            using var subscription = DomainEvents.RegisterHandler<CompilationUnitUpdatedEvent>(ev =>
            {
                _unitUpdatedEventHandler.Handle(ev);
            });

            var functionData = _compilationModule.AddNewFunction(unitUniqueId, _unitUpdatedEventHandler);

            // The created event is published before the editor view is built. It carries the
            // translated function and its generated source.
            _eventAggregator.Publish(new FunctionCreatedEvent(
                Translator.ToFunction(functionData),
                functionData.UnitData.SourceCode));

            var editorPresenter = _editorPresenterManager.GetEditorPresenter(unitUniqueId);
            var hostedEditorView = CreateHostedEditorView(unitUniqueId, editorPresenter);

            // The returned id is parsed from the unit data's SourceFileId, not taken from the
            // local fileId.
            return new CreateFunctionResult(
                Guid.Parse(functionData.UnitData.SourceFileId),
                hostedEditorView, functionData.UnitData.SourceCode,
                functionData.UnitData.Name);
        }

        /// <summary>
        /// Follows the same steps as HandleCreateFunction without the domain event subscription.
        /// The result reuses the locally generated fileId.
        /// </summary>
        private CreateFunctionBlockResult HandleCreateFunctionBlock(CreateFunctionBlockCommand command)
        {
            var fileId = Guid.NewGuid();
            string unitUniqueId = fileId.ToString();

            var functionBlockData = _compilationModule.AddNewFunctionBlock(unitUniqueId, _unitUpdatedEventHandler);

            _eventAggregator.Publish(new FunctionBlockCreatedEvent(
                Translator.ToFunctionBlock(functionBlockData),
                functionBlockData.UnitData.SourceCode));

            var editorPresenter = _editorPresenterManager.GetEditorPresenter(unitUniqueId);
            var hostedEditorView = CreateHostedEditorView(unitUniqueId, editorPresenter);

            return new CreateFunctionBlockResult(fileId,
                hostedEditorView, functionBlockData.UnitData.SourceCode,
                functionBlockData.UnitData.Name);
        }

        /// <summary>
        /// Undo and Redo act on the presenter that the manager returns for the unit id.
        /// </summary>
        private CommandResult HandleUndo(UndoCommand undo)
        {
            _editorPresenterManager.GetEditorPresenter(undo.FunctionId.ToString()).Undo();
            return SuccessfulResult.Instance;
        }

        private CommandResult HandleRedo(RedoCommand redo)
        {
            _editorPresenterManager.GetEditorPresenter(redo.FunctionId.ToString()).Redo();
            return SuccessfulResult.Instance;
        }

        /// <summary>
        /// Uses the same caret-at-end selection as usage navigation, but goes straight to the
        /// unit's presenter instead of through the navigation service.
        /// </summary>
        private CommandResult HandleNavigateCommand(NavigateCommand command)
        {
            _editorPresenterManager.GetEditorPresenter(command.UnitUid.ToString())
                .NavigateTo(NavigationData.WhenCaretCoincideToSelectionEnd(
                    command.SelectionPosition.StartSelectionLineNumber,
                    command.SelectionPosition.StartSelectionColumnNumber,
                    command.SelectionPosition.EndSelectionLineNumber,
                    command.SelectionPosition.EndSelectionColumnNumber));

            return SuccessfulResult.Instance;
        }

        /// <summary>
        /// The document sequences are lazy, so they are built only when AddUnitsBySources
        /// enumerates them.
        /// </summary>
        private CommandResult HandleAddUnitsCommand(AddUnitsCommand command)
        {
            var functions = command.Functions.Select(function => new UserSourceDocument(function.Document.SourceCode, function.SourceFileId.ToString(), function.Document.Name));
            var functionBlocks = command.FunctionBlocks.Select(functionBlock => new UserSourceDocument(functionBlock.Document.SourceCode, functionBlock.SourceFileId.ToString(), functionBlock.Document.Name));

            // New added-unit handlers are created on each call and share the adapter's builder,
            // repository, presenter manager and messenger.
            var functionAddedEventHandler = new FunctionAddedEventHandler(_programBuilder, _unitRepository, _editorPresenterManager, _messenger);
            var functionBlockAddedEventHandler = new FunctionBlockAddedEventHandler(_programBuilder, _unitRepository, _editorPresenterManager, _messenger);

            // Union combines the two registrations into one disposable. It is released when the
            // method returns, so only events raised during AddUnitsBySources reach these handlers.
            using var subscription = DomainEvents
                .RegisterHandler<FunctionAdded>(ev =>
                {
                    functionAddedEventHandler.Handle(ev);
                }).Union(DomainEvents.RegisterHandler<FunctionBlockAdded>(ev =>
                {
                    functionBlockAddedEventHandler.Handle(ev);
                }));

            _compilationModule.AddUnitsBySources(functions, functionBlocks);
            return SuccessfulResult.Instance;
        }

        /// <summary>
        /// Falls back to the raw file id when no document is found or the document has no name.
        /// </summary>
        public string GetUserFriendlyName(string sourceFile)
        {
            return _sourceDocumentRepo.LoadByFileId(sourceFile)?.Name ?? sourceFile;
        }

        /// <summary>
        /// Used by the create and open handlers. It builds the error list for the unit, passes this
        /// adapter as its name service, wraps it with the presenter in a hosted view model, and
        /// asks the view factory for the view.
        /// </summary>
        private IHostedEditorView CreateHostedEditorView(string unitUniqueId, EditorPresenter editorPresenter)
        {
            var errorsListViewModel =
                new ErrorsListViewModel(unitUniqueId, _compilationModule, _codeNavigationService, this, _messenger,
                    _simulationErrorCollection);

            HostedEditorViewModel hostedEditorViewModel = new(editorPresenter, errorsListViewModel);

            return _viewFactory.CreateEditorView(hostedEditorViewModel, editorPresenter);
        }
    }
}
