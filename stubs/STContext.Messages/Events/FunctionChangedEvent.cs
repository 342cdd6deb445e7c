// Stand-in for the host's ST-context message library: a function's declaration, documentation or invocations changed.
using CommandProcessor;

namespace STContext.Messages.Events;

public sealed class FunctionChangedEvent : Event
{
    public FunctionChangedEvent(FunctionData function)
    {
        Function = function;
    }

    public FunctionData Function { get; }
}
