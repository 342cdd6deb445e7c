// Stand-in for the ST language library's simulator: the host's request to run one step of a function.
namespace Jalmenex.STLanguage.Application.Simulation;

/// <summary>The argument values in declaration order, the function's source file id and the step's times.</summary>
public sealed class SimulateFunctionRequest
{
    public SimulateFunctionRequest(object[] stack, string functionId, uint currentTime, DateTime currentDateTime)
    {
        Stack = stack;
        FunctionId = functionId;
        CurrentTime = currentTime;
        CurrentDateTime = currentDateTime;
    }

    public object[] Stack { get; }

    public string FunctionId { get; }

    public uint CurrentTime { get; }

    public DateTime CurrentDateTime { get; }
}
