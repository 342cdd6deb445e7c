// Stand-in for the host's ST-context message library: the editor asks the host to open a function block at a selection.
using CommandProcessor;

namespace STContext.Messages.Events;

/// <summary>
/// Asks the host to open the function block <see cref="FunctionBlockId"/> and select
/// <see cref="SelectionPosition"/> in it.
/// </summary>
public sealed class NavigationRequestToFunctionBlockCreatedEvent : Event
{
    public NavigationRequestToFunctionBlockCreatedEvent(Guid functionBlockId, NavigationData selectionPosition)
    {
        FunctionBlockId = functionBlockId;
        SelectionPosition = selectionPosition;
    }

    public Guid FunctionBlockId { get; }

    public NavigationData SelectionPosition { get; }
}
