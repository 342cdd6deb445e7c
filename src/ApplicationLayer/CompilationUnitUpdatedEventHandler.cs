/*
 * Reacts to a compilation unit update by rechecking its declaration, pushing its errors to the
 * editor and renaming its stored source document after the unit. It then queues notifications in
 * three dictionaries keyed by source file id. These are flushed only after a 1500 ms wait that no
 * later event interrupts. Each new event cancels the previous wait, so a burst of edits ends in
 * one flush that carries the latest queued action per file. Function and function block
 * notifications are re-evaluated at flush time: the unit must still load and pass its
 * specification.
 */
using CommunityToolkit.Mvvm.Messaging;
using DomainTemplates;
using DomainTemplates.Specifications;
using Jalmenex.STEditor.Messages;
using Jalmenex.STLanguage;
using Jalmenex.STLanguage.Application;
using Jalmenex.STLanguage.Application.BoundaryObjects;
using Jalmenex.STLanguage.Domain;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Domain.Documentation;

namespace Jalmenex.STEditor.ApplicationLayer;

public class CompilationUnitUpdatedEventHandler : IDomainEventHandler<CompilationUnitUpdatedEvent>
{
    private readonly ITaskDelayService _delayService;
    private readonly IOutputAdapter _outputAdapter;
    private readonly ISpecification<CompilationUnit> _functionBlockSpecification;
    private readonly ISpecification<CompilationUnit> _functionSpecification;
    private readonly IEventStore _eventStore;
    private readonly IMessenger _messenger;
    /// <summary>
    /// Pending notifications per source file id. A later event for the same file replaces its
    /// earlier action, and each flush runs and then empties the dictionaries.
    /// </summary>
    private readonly Dictionary<string, Action> _notifyOnFunctionBlockChanged;
    private readonly Dictionary<string, Action> _notifyOnFunctionChanged;
    private readonly Dictionary<string, Action> _notifyOnSourceCodeChanged;
    private readonly IUnitRepository _unitRepository;
    private readonly IUpdateEditor _updateEditor;
    private readonly ISourceDocumentRepository _sourceDocumentRepo;
    /// <summary>
    /// Token source of the most recent Handle call. The next call cancels it before replacing it.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;

    public CompilationUnitUpdatedEventHandler(IOutputAdapter outputAdapter,
        IUpdateEditor updateEditor,
        IMessenger messenger,
        IUnitRepository compilationUnitRepository,
        ISourceDocumentRepository sourceDocumentRepo,
        IEventStore eventStore,
        ISpecification<CompilationUnit> functionSpecification,
        IUnitRepository unitRepository,
        ITaskDelayService delayService)
    {
        _outputAdapter = outputAdapter;
        _updateEditor = updateEditor;
        _messenger = messenger;
        _sourceDocumentRepo = sourceDocumentRepo;
        _eventStore = eventStore;
        _functionSpecification = functionSpecification;
        _unitRepository = unitRepository;
        _delayService = delayService;
        var uniqueUnitNameSpecification = new UniqueUnitNameSpecification(compilationUnitRepository);
        // A function block must have a valid declaration and a name that is unique according to
        // the repository passed as compilationUnitRepository. Functions use the injected
        // specification unchanged.
        _functionBlockSpecification = new AndSpecification<CompilationUnit>(
            new ISpecification<CompilationUnit>[]
            {
                new FunctionBlockDeclarationValidSpecification(),
                uniqueUnitNameSpecification
            });
        _notifyOnFunctionChanged = new Dictionary<string, Action>();
        _notifyOnFunctionBlockChanged = new Dictionary<string, Action>();
        _notifyOnSourceCodeChanged = new Dictionary<string, Action>();
    }

    public async void Handle(CompilationUnitUpdatedEvent ev)
    {
        try
        {
            // An earlier call disposes its source in its finally block while the field still
            // refers to it. Cancelling that source throws ObjectDisposedException, which is
            // ignored because that wait has already ended.
            _cancellationTokenSource?.Cancel();
        }
        catch(ObjectDisposedException)
        {
            // ignored
        }

        var unit = _unitRepository.LoadBySourceFileId(ev.UpdatedUnitSourceFileId)
                   ?? throw new InvalidOperationException();

        // Errors are refreshed and sent right away on every event; only the output adapter
        // notifications wait for the delay.
        unit.CheckDeclaration();

        _messenger.Send(new ErrorsChangedMessage());
        _updateEditor.UpdateErrors(unit.Errors, unit.SourceFileId);

        var updatedDocument = UpdateSourceDocumentName(unit.SourceFileId, unit.Name);

        // The closure captures this event's renamed document, so a flush sends the code as it was
        // when the event was handled. This action is queued before the type switch below.
        _notifyOnSourceCodeChanged[ev.UpdatedUnitSourceFileId] = () =>
        {
            _outputAdapter.NotifyOnSourceCodeChanged(updatedDocument.Code, updatedDocument.FileId);
        };

        switch(unit.Type)
        {
            case UnitType.Function:
                NotifyOnFunctionUpdated(ev, updatedDocument);
                break;
            case UnitType.FunctionBlock:
                NotifyOnFunctionBlockUpdated(ev, updatedDocument);
                break;
            default:
                throw new NotSupportedException();
        }

        // The local copy lets finally dispose this call's own source, even when a later call has
        // already put a new one in the field.
        _cancellationTokenSource = new CancellationTokenSource();
        var cancellationTokenSource = _cancellationTokenSource;
        try
        {
            // Example: edits arrive at 0 ms and 800 ms. At 800 ms the first call's token is
            // cancelled, so it ends without flushing. The second call flushes at about 2300 ms and
            // sends the actions queued for both events.
            await _delayService.Delay(1500, cancellationTokenSource.Token);

            // Also covers a delay that completes normally even though cancellation was requested.
            if(cancellationTokenSource.Token.IsCancellationRequested)
            {
                return;
            }

            // Source code notifications go out first, then functions, then function blocks.
            _notifyOnSourceCodeChanged.Values.ForEach(action => action.Invoke());
            _notifyOnSourceCodeChanged.Clear();
            _notifyOnFunctionChanged.Values.ForEach(action => action.Invoke());
            _notifyOnFunctionChanged.Clear();
            _notifyOnFunctionBlockChanged.Values.ForEach(action => action.Invoke());
            _notifyOnFunctionBlockChanged.Clear();
        }
        catch(TaskCanceledException)
        {
            // ignored
        }
        finally
        {
            cancellationTokenSource.Dispose();
        }
    }

    private UserSourceDocument UpdateSourceDocumentName(string sourceFileId, string name)
    {
        // A missing document throws. The value returned by UpdateName is the one stored and
        // returned.
        var document = (_sourceDocumentRepo.LoadByFileId(sourceFileId)
                        ?? throw new InvalidOperationException()).UpdateName(name);
        _sourceDocumentRepo.Store(document);

        return document;
    }

    /// <summary>
    /// The lambda runs at flush time, so the unit is reloaded and checked then. A missing unit or a
    /// failed specification skips the notification silently, while missing template documentation
    /// throws.
    /// </summary>
    private void NotifyOnFunctionBlockUpdated(CompilationUnitUpdatedEvent ev, UserSourceDocument userSourceDocument) =>
        _notifyOnFunctionBlockChanged[ev.UpdatedUnitSourceFileId] = () =>
        {
            var updatedUnit = _unitRepository.LoadBySourceFileId(ev.UpdatedUnitSourceFileId);
            if(updatedUnit == null)
            {
                return;
            }

            if(!_functionBlockSpecification.IsSatisfied(updatedUnit))
            {
                return;
            }

            var functionBlockDocumentation = updatedUnit.Environment.GetFunctionBlockTemplate(updatedUnit.Name)
                                                         ?.Documentation;
            if(functionBlockDocumentation == null)
            {
                throw new InvalidOperationException();
            }

            // Only the latest UnitInvocationsChanged event for this unit counts. Its invoked names
            // are resolved to units and reduced to distinct source file ids. With no such event,
            // null is passed as the invocations.
            var lastUnitInvocationsChanged =
                _eventStore.ExtractAllEventsByAggregate<UnitInvocationsChanged>(updatedUnit).LastOrDefault();
            var functionBlockInvocations =
                lastUnitInvocationsChanged?.InvokedUnitNames.SelectMany(LoadUnits).Select(item => item.SourceFileId)
                                          .Distinct();

            _outputAdapter.NotifyOnFunctionBlockChanged(new FunctionBlockData(
                                                            CompilationUnitData.Create(updatedUnit,
                                                                userSourceDocument.Code),
                                                            functionBlockDocumentation,
                                                            functionBlockInvocations?.ToArray()));
        };

    /// <summary>
    /// Same flow as for function blocks, but it uses the function lookup and the injected function
    /// specification.
    /// </summary>
    private void NotifyOnFunctionUpdated(CompilationUnitUpdatedEvent ev, UserSourceDocument userSourceDocument) =>
        _notifyOnFunctionChanged[ev.UpdatedUnitSourceFileId] = () =>
        {
            var updatedUnit = _unitRepository.LoadBySourceFileId(ev.UpdatedUnitSourceFileId);
            if(updatedUnit == null)
            {
                return;
            }

            if(!_functionSpecification.IsSatisfied(updatedUnit))
            {
                return;
            }

            var functionDocumentation = updatedUnit.Environment.GetFunction(updatedUnit.Name)?.Documentation;
            if(functionDocumentation == null)
            {
                throw new InvalidOperationException();
            }

            var lastUnitInvocationsChanged =
                _eventStore.ExtractAllEventsByAggregate<UnitInvocationsChanged>(updatedUnit).LastOrDefault();
            var functionInvocations =
                lastUnitInvocationsChanged?.InvokedUnitNames.SelectMany(LoadUnits).Select(item => item.SourceFileId)
                                          .Distinct();

            _outputAdapter.NotifyOnFunctionChanged(new FunctionData(
                                                       CompilationUnitData.Create(updatedUnit,
                                                           userSourceDocument.Code), functionDocumentation,
                                                       functionInvocations?.ToArray()));
        };

    /// <summary>
    /// One name can resolve to several units, and all of them contribute source file ids.
    /// </summary>
    private IEnumerable<CompilationUnit> LoadUnits(string unitName) => _unitRepository.LoadByName(unitName);
}
