// Stand-in for the host's ST-context message library: run a function once on given arguments.
using CommandProcessor;

namespace STContext.Messages.Commands;

/// <summary>
/// Runs the function once: <see cref="Stack"/> holds the argument values in declaration order,
/// <see cref="CurrentTime"/> is in milliseconds.
/// </summary>
public sealed class SimulateFunctionCommand : Command
{
    public SimulateFunctionCommand(object[] stack, Guid functionId, uint currentTime, DateTime currentDateTime)
    {
        Stack = stack;
        FunctionId = functionId;
        CurrentTime = currentTime;
        CurrentDateTime = currentDateTime;
    }

    public object[] Stack { get; }

    public Guid FunctionId { get; }

    public uint CurrentTime { get; }

    public DateTime CurrentDateTime { get; }
}
