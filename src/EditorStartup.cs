/*
 * Wires up the whole editor in one constructor and gives the host two entry points: Host for its
 * commands and LogicContextEventHandler for its events. The messenger, event store, delay service,
 * repositories, presenter collection and simulator are each created once and passed into several
 * services, so those services share that state. Objects are built in dependency order, each one
 * before the constructor call that takes it, and the graph is fixed once the constructor returns.
 */
using CommandProcessor;
using CommunityToolkit.Mvvm.Messaging;
using Jalmenex.STEditor.ApplicationLayer;
using Jalmenex.STEditor.ApplicationLayer.Simulation;
using Jalmenex.STEditor.Infrastructure.Adapters;
using Jalmenex.STEditor.Infrastructure.Adapters.Converters;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation;
using Jalmenex.STEditor.Infrastructure.Adapters.Snippets;
using Jalmenex.STEditor.Infrastructure.Details;
using Jalmenex.STEditor.Infrastructure.Details.ContextMenu;
using Jalmenex.STEditor.Infrastructure.Details.Snippets;
using Jalmenex.STLanguage.Application.Adapters;
using Jalmenex.STLanguage.Application.Simulation;
using Jalmenex.STLanguage.Domain.Simulation;
using Jalmenex.STLanguage.Domain.Testing.Simulation;
using Jalmenex.STLanguage.Infrastructure.Adapters;
using Jalmenex.STLanguage.Infrastructure.Adapters.Compilation;

namespace Jalmenex.STEditor;

/// <summary>
/// The start of the editor. The host hands in its event aggregator and its logic-context command
/// processor (password checks, warnings, simulation switches) and gets back the entry for its
/// commands and the handler for its own events.
/// </summary>
public sealed class EditorStartup
{
    /// <summary>
    /// Always passes a new ViewFactory, so a host using this constructor gets the views that
    /// factory creates.
    /// </summary>
    public EditorStartup(IEventAggregator eventAggregator, ICommandProcessor logicContextCommandProcessor)
        : this(eventAggregator, logicContextCommandProcessor, new ViewFactory())
    {
    }

    internal EditorStartup(IEventAggregator eventAggregator, ICommandProcessor logicContextCommandProcessor,
        IViewFactory viewFactory)
    {
        // A new messenger, not WeakReferenceMessenger.Default, so messages reach only recipients
        // registered on this instance. It goes to the presenter factory, presenter manager,
        // simulation services, host adapter and tab removal.
        var messenger = new WeakReferenceMessenger();
        var eventStore = new EventStore();
        var delayService = new TaskDelayService();
        // The editor's one unit repository; compilation, program building, presenters, simulation
        // and the host adapter all take this same instance.
        var unitRepository = new CompilationUnitsRepository();
        var sourceDocumentRepository = new SourceDocumentRepository();
        // The presenter factory and the host adapter both receive this same module, which holds
        // the shared repositories and event store.
        var compilationModule = new CompilationModule(unitRepository, sourceDocumentRepository, eventStore);
        var programBuilder = new ProgramBuilder(unitRepository);
        var outputAdapter = new OutputAdapter(eventAggregator);

        // Providers that stop the chain on their own kind of node come first; the others add their
        // snippets to those of the rest of the chain.
        var snippetsProvider = new DocumentationSnippetsProvider(
            new FunctionBlockVariableAccessSnippetsProvider(
                new IdentifierInvocationSnippetsProvider(
                    new DefaultSnippetsProvider(
                        new FunctionSnippetsProvider(
                            new FunctionBlockSnippetsProvider())))));
        var presenterFactory = new EditorPresenterFactory(compilationModule,
            new MenuItemViewModelFactory(new HighlightSymbolsService(logicContextCommandProcessor)),
            outputAdapter, unitRepository, new ShowSnippetsWindow(), snippetsProvider,
            logicContextCommandProcessor, messenger, sourceDocumentRepository, delayService, eventStore);

        // One collection given to both the presenter manager and the source code navigator, so
        // both see the same presenters.
        var presenters = new EditorPresenterCollection();
        // Shared by variable updates, all four simulation services and tab removal, so they work
        // on one environment store.
        var environmentRepository = new SimulationEnvironmentRepository();
        var variableViewModelFactory = new SimulationVariableViewModelFactory(
            new UpdateSimulationVariableService(environmentRepository), new TimeValueConverter(),
            new DateTimeValueConverter(), new UdintValueConverter(), new RealValueConverter(),
            new BooleanValueConverter());
        var presenterManager = new EditorPresenterManager(unitRepository, presenterFactory,
            sourceDocumentRepository, variableViewModelFactory, presenters,
            new EditorModeSourceCodeNavigator(presenters, unitRepository, presenterFactory),
            logicContextCommandProcessor, messenger);

        // One simulator, used by the manager's step service and by the host adapter's function and
        // function block simulation services.
        var simulator = new Simulator(unitRepository);
        var simulationManager = new SimulationManager(
            new SwitchToSimulationModeService(programBuilder, presenterManager, unitRepository,
                environmentRepository, new GenerateCodeWithTagsService(), sourceDocumentRepository,
                new FbInstanceIdGenerator()),
            new SwitchToEditorModeService(presenterManager, environmentRepository, messenger),
            new MakeSimulationStepService(unitRepository, environmentRepository, simulator, presenterManager,
                messenger),
            new ResetSimulationService(unitRepository, environmentRepository, presenterManager, messenger));

        Host = new HostAdapter(eventAggregator, viewFactory, presenterManager, outputAdapter, compilationModule,
            unitRepository, messenger, sourceDocumentRepository, eventStore, delayService, programBuilder,
            simulationManager, new SimulationErrorCollection(),
            new SimulateFunctionBlockService(unitRepository, simulator),
            new SimulateFunctionService(unitRepository, simulator));
        // Gets the same presenter manager, messenger and environment repository as the host side,
        // so removing a tab acts on that shared state.
        LogicContextEventHandler = new LogicContextEventHandler(
            new RemoveEditorTabService(presenterManager, messenger, environmentRepository));
    }

    /// <summary>
    /// Takes the host's commands.
    /// </summary>
    public ICommandProcessor Host { get; }

    /// <summary>
    /// Takes the host's events, such as a closed tab.
    /// </summary>
    public IEventHandler LogicContextEventHandler { get; }
}
