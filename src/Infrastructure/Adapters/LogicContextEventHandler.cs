/*
 * Closes the editor tab whose source file id matches the program element named in a tab-closed
 * event.
 */
using CommandProcessor;
using ProgramRelayFbd.Messages.Events.ST;
using Jalmenex.STEditor.ApplicationLayer.Simulation;

namespace Jalmenex.STEditor.Infrastructure.Adapters;

internal sealed class LogicContextEventHandler : IEventHandler
{
    public LogicContextEventHandler(RemoveEditorTabService removeTabService)
    {
        _removeTabService = removeTabService;
    }

    /// <inheritdoc/>
    public void Handle(Event @event)
    {
        try
        {
            // Dispatch picks a When overload by the event's runtime type; an event with no
            // matching overload throws the binder exception, which is swallowed so such events are
            // ignored.
            When((dynamic)@event);
        }
        catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
        {
        }
    }

    private void When(TabClosedEvent ev)
    {
        var sourceFileId = ev.CalledProgramElementUId.ToString();

        _removeTabService.RemoveBySourceFileId(sourceFileId);
    }

    private readonly RemoveEditorTabService _removeTabService;
}
