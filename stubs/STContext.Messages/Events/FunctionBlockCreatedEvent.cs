// Stand-in for the host's ST-context message library: a function block was created.
using CommandProcessor;

namespace STContext.Messages.Events;

public sealed class FunctionBlockCreatedEvent : Event
{
    public FunctionBlockCreatedEvent(FunctionBlockData functionBlock, string sourceCode)
    {
        FunctionBlock = functionBlock;
        SourceCode = sourceCode;
    }

    public FunctionBlockData FunctionBlock { get; }

    public string SourceCode { get; }
}
