// Stand-in for the host's logic-context message library: the host closed the tab of a unit's editor.
using CommandProcessor;

namespace ProgramRelayFbd.Messages.Events.ST;

/// <summary>The host closed the editor tab of the function or function block <see cref="CalledProgramElementUId"/>.</summary>
public sealed class TabClosedEvent : Event
{
    public TabClosedEvent(Guid calledProgramElementUId)
    {
        CalledProgramElementUId = calledProgramElementUId;
    }

    public Guid CalledProgramElementUId { get; }
}
