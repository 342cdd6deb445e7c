// Stand-in for the host's ST-context message library: the editor asks the host to open a function at a selection.
using CommandProcessor;

namespace STContext.Messages.Events;

/// <summary>
/// Asks the host to open the function <see cref="FunctionId"/> and select <see cref="SelectionPosition"/> in it.
/// </summary>
public sealed class NavigationRequestToFunctionCreatedEvent : Event
{
    public NavigationRequestToFunctionCreatedEvent(Guid functionId, NavigationData selectionPosition)
    {
        FunctionId = functionId;
        SelectionPosition = selectionPosition;
    }

    public Guid FunctionId { get; }

    public NavigationData SelectionPosition { get; }
}
