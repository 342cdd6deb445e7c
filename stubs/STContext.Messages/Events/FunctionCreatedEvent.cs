// Stand-in for the host's ST-context message library: a function was created.
using CommandProcessor;

namespace STContext.Messages.Events;

public sealed class FunctionCreatedEvent : Event
{
    public FunctionCreatedEvent(FunctionData function, string sourceCode)
    {
        Function = function;
        SourceCode = sourceCode;
    }

    public FunctionData Function { get; }

    public string SourceCode { get; }
}
