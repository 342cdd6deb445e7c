// Stand-in for the ST language library's simulator: the host's request to run one step of a function block instance.
namespace Jalmenex.STLanguage.Application.Simulation;

/// <summary>The instance's variable values by name, the function block's source file id, the host's instance id and the step's times.</summary>
public sealed class SimulateFunctionBlockRequest
{
    public SimulateFunctionBlockRequest(Dictionary<string, object> variables, string templateFunctionBlockId, int instanceId,
        uint currentTime, DateTime currentDateTime)
    {
        Variables = variables;
        TemplateFunctionBlockId = templateFunctionBlockId;
        InstanceId = instanceId;
        CurrentTime = currentTime;
        CurrentDateTime = currentDateTime;
    }

    public Dictionary<string, object> Variables { get; }

    public string TemplateFunctionBlockId { get; }

    public int InstanceId { get; }

    public uint CurrentTime { get; }

    public DateTime CurrentDateTime { get; }
}
