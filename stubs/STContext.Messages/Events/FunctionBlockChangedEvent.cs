// Stand-in for the host's ST-context message library: a function block's declaration, documentation or invocations changed.
using CommandProcessor;

namespace STContext.Messages.Events;

public sealed class FunctionBlockChangedEvent : Event
{
    public FunctionBlockChangedEvent(FunctionBlockData functionBlock)
    {
        FunctionBlock = functionBlock;
    }

    public FunctionBlockData FunctionBlock { get; }
}
