/*
 * Turns editor callbacks into messaging events and publishes them through the shared event
 * aggregator. Each method converts string source ids to GUIDs, maps editor boundary types to the
 * message types, and publishes at once, so the adapter keeps no state beyond the aggregator.
 */
using System;
using CommandProcessor;
using STContext.Messages.Events;
using Jalmenex.STLanguage.Application;
using Jalmenex.STLanguage.Application.BoundaryObjects;
using ProgramRelayFbd.Messages.Events.ST;
using STContext.Messages;
using FunctionData = Jalmenex.STLanguage.Application.BoundaryObjects.FunctionData;
using FunctionBlockData = Jalmenex.STLanguage.Application.BoundaryObjects.FunctionBlockData;
using NavigationData = Jalmenex.STLanguage.Application.BoundaryObjects.NavigationData;

namespace Jalmenex.STEditor.Infrastructure.Adapters;

internal class OutputAdapter : IOutputAdapter
{
    public OutputAdapter(IEventAggregator eventAggregator)
    {
        _eventAggregator = eventAggregator;
    }

    public void NotifyOnUndoRedoChanged(string unitUniqueId, bool canUndo, bool canRedo)
    {
        // Guid.Parse throws FormatException for an id that is not a GUID, before anything is
        // published.
        var unitId = Guid.Parse(unitUniqueId);
        // Two separate events go out, redo availability first, then undo.
        _eventAggregator.Publish(new AvailabilityOfRedoChangedEvent(unitId, canRedo));
        _eventAggregator.Publish(new AvailabilityOfUndoChangedEvent(unitId, canUndo));
    }

    public void RequestNavigationToFunction(string targetSourceUniqueId, NavigationData navigationData)
    {
        // Navigation data is copied field by field into the message type of the same name, keeping
        // the start and end line and column of the selection.
        _eventAggregator.Publish(
            new NavigationRequestToFunctionCreatedEvent(Guid.Parse(targetSourceUniqueId),
                new STContext.Messages.NavigationData(navigationData.StartSelectionLineNumber,
                    navigationData.StartSelectionColumnNumber, navigationData.EndSelectionLineNumber,
                    navigationData.EndSelectionColumnNumber)));
    }

    public void RequestNavigationToFunctionBlock(string targetSourceUniqueId, NavigationData navigationData)
    {
        _eventAggregator.Publish(
            new NavigationRequestToFunctionBlockCreatedEvent(Guid.Parse(targetSourceUniqueId),
                new STContext.Messages.NavigationData(navigationData.StartSelectionLineNumber,
                    navigationData.StartSelectionColumnNumber,
                    navigationData.EndSelectionLineNumber, navigationData.EndSelectionColumnNumber)));
    }

    public void NotifyOnFunctionChanged(FunctionData functionData)
    {
        // Publishes whatever event Translator.To builds from the function data; the function block
        // overload below works the same way.
        _eventAggregator.Publish(Translator.To(functionData));
    }

    public void NotifyOnFunctionBlockChanged(FunctionBlockData functionBlockData)
    {
        _eventAggregator.Publish(Translator.To(functionBlockData));
    }

    public void NotifyOnSourceCodeChanged(string sourceCode, string sourceFileId)
    {
        _eventAggregator.Publish(new SourceCodeChangedEvent(Guid.Parse(sourceFileId), sourceCode));
    }

    private readonly IEventAggregator _eventAggregator;
}
