/*
 * When a function is added, re-analyzes each unit that uses its name so their errors take the new
 * function into account. It then pushes the errors of those units and of the added unit to the
 * editor and sends one ErrorsChangedMessage.
 */
using CommunityToolkit.Mvvm.Messaging;
using DomainTemplates;
using Jalmenex.STEditor.Messages;
using Jalmenex.STLanguage.Application;
using Jalmenex.STLanguage.Domain.Compilation;

namespace Jalmenex.STEditor.ApplicationLayer;

internal class FunctionAddedEventHandler : IDomainEventHandler<FunctionAdded>
{
    private readonly IProgramBuilder _programBuilder;
    private readonly IMessenger _messenger;
    private readonly IUnitRepository _unitRepository;
    private readonly IUpdateEditor _updateEditor;

    public FunctionAddedEventHandler(IProgramBuilder programBuilder,
        IUnitRepository unitRepository,
        IUpdateEditor updateEditor,
        IMessenger messenger)
    {
        _programBuilder = programBuilder;
        _unitRepository = unitRepository;
        _updateEditor = updateEditor;
        _messenger = messenger;
    }

    public void Handle(FunctionAdded @event)
    {
        var unit = _unitRepository.LoadBySourceFileId(@event.SourceFileId)
               ?? throw new InvalidOperationException();

        // Materialized because the same units are analyzed and then enumerated again for the
        // editor update.
        var invokers = _unitRepository.LoadFunctionUsages(unit.Name).ToList();

        _programBuilder.Analyze(invokers);

        // The added unit is not re-analyzed here; only its current errors are shown.
        var updatedUnits = invokers.Append(unit);

        foreach(var updatedUnit in updatedUnits)
        {
            _updateEditor.UpdateErrors(updatedUnit.Errors, updatedUnit.SourceFileId);
        }

        // Sent once, after all editor updates, rather than once per unit.
        _messenger.Send(new ErrorsChangedMessage());
    }
}
