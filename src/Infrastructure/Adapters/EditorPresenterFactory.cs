/*
 * Builds an editor presenter for a compilation unit and wires the presenter manager into the
 * services that presenter uses. Dependencies received by the constructor are shared by every
 * presenter this factory creates. The update handler and the edit, navigation and selection
 * services are created anew on each Create call, so each presenter gets its own instances. Create
 * is internal, and its result is registered in the presenter collection by the navigator that
 * calls it.
 */
using CommandProcessor;
using CommunityToolkit.Mvvm.Messaging;
using DomainTemplates;
using DomainTemplates.Specifications;
using Jalmenex.STEditor.ApplicationLayer;
using Jalmenex.STEditor.Infrastructure.Adapters.ContextMenu;
using Jalmenex.STLanguage.Application;
using Jalmenex.STLanguage.Domain;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Infrastructure.Adapters;


namespace Jalmenex.STEditor.Infrastructure.Adapters;

public sealed class EditorPresenterFactory
{
    private readonly CompilationModule _compilationModule;
    private readonly IMenuItemViewModelFactory _menuItemViewModelFactory;
    private readonly IOutputAdapter _outputAdapter;
    private readonly IUnitRepository _unitRepository;
    private readonly IShowSnippetsWindow _showSnippetsWindow;
    private readonly ISnippetsProvider _snippetsProvider;
    private readonly ICommandProcessor _logicContextCommandProcessor;
    private readonly ISourceDocumentRepository _sourceDocumentRepository;
    private readonly ITaskDelayService _delayService;
    private readonly IEventStore _eventStore;
    private readonly IMessenger _messenger;


    public EditorPresenterFactory(
        CompilationModule compilationModule,
        IMenuItemViewModelFactory menuItemViewModelFactory,
        IOutputAdapter outputAdapter,
        IUnitRepository unitRepository,
        IShowSnippetsWindow showSnippetsWindow,
        ISnippetsProvider snippetsProvider,
        ICommandProcessor logicContextCommandProcessor,
        IMessenger messenger, ISourceDocumentRepository sourceDocumentRepository, ITaskDelayService delayService, IEventStore eventStore)
    {
        _compilationModule = compilationModule;
        _menuItemViewModelFactory = menuItemViewModelFactory;
        _outputAdapter = outputAdapter;
        _unitRepository = unitRepository;
        _showSnippetsWindow = showSnippetsWindow;
        _snippetsProvider = snippetsProvider;
        _logicContextCommandProcessor = logicContextCommandProcessor;
        _messenger = messenger;
        _sourceDocumentRepository = sourceDocumentRepository;
        _delayService = delayService;
        _eventStore = eventStore;
    }


    /// <summary>
    /// Takes the presenter manager because each new service and the update handler receive it,
    /// letting them reach other presenters.
    /// </summary>
    internal EditorPresenter Create(CompilationUnit unit, EditorPresenterManager presenterManager)
    {
        var uniqueUnitNameSpecification = new UniqueUnitNameSpecification(_unitRepository);
        // The handler checks updated units against two specifications joined with
        // AndSpecification: a valid function declaration, and a unit name that is unique across
        // the unit repository. The unit repository is passed in two separate argument positions.
        var handler = new CompilationUnitUpdatedEventHandler(_outputAdapter, presenterManager, _messenger, _unitRepository, _sourceDocumentRepository, _eventStore, 
            new AndSpecification<CompilationUnit>(new ISpecification<CompilationUnit>[] { new FunctionDeclarationValidSpecification(), uniqueUnitNameSpecification }), _unitRepository, _delayService);
        // The same handler instance goes both to the edit service and to the presenter. Multi-edit
        // updates and typed changes therefore report through one handler.
        var sourceEditService = new EditSourceCodeSelectionsService(_compilationModule, presenterManager, handler);
        var codeNavigationService = new CodeNavigationService(_outputAdapter, presenterManager, _unitRepository);
        var sourceCodeSelectionService = new SourceCodeSelectionService(_unitRepository, presenterManager);
        
        // The snippets provider and the delay service are forwarded unchanged. The presenter
        // builds its own source-code-changed handler from them.
        return new EditorPresenter(unit, _compilationModule, sourceEditService, _menuItemViewModelFactory, codeNavigationService, sourceCodeSelectionService, _showSnippetsWindow , _snippetsProvider, _logicContextCommandProcessor, _outputAdapter, handler, _sourceDocumentRepository,_delayService);
    }
}
