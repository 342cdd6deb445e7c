// Stand-in for the host's ST-context message library: the outcome of running a function once.
using CommandProcessor;

namespace STContext.Messages.CommandResults;

/// <summary><see cref="Stack"/> holds the values after the run, in the same order as the command's stack.</summary>
public sealed class SimulateFunctionResult : CommandResult
{
    public SimulateFunctionResult(Guid functionId, object[] stack)
    {
        FunctionId = functionId;
        Stack = stack;
    }

    public Guid FunctionId { get; }

    public object[] Stack { get; }
}
