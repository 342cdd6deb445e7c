// Stand-in for the host's ST-context message library: run one step of a function block instance on given variable values.
using CommandProcessor;

namespace STContext.Messages.Commands;

/// <summary>
/// Runs one step of instance <see cref="InstanceId"/> of the function block: <see cref="Variables"/> maps
/// lower-case variable names to values, <see cref="CurrentTime"/> is in milliseconds.
/// </summary>
public sealed class SimulateFunctionBlockCommand : Command
{
    public SimulateFunctionBlockCommand(Dictionary<string, object> variables, Guid templateFunctionBlockId,
        int instanceId, uint currentTime, DateTime currentDateTime)
    {
        Variables = variables;
        TemplateFunctionBlockId = templateFunctionBlockId;
        InstanceId = instanceId;
        CurrentTime = currentTime;
        CurrentDateTime = currentDateTime;
    }

    public Dictionary<string, object> Variables { get; }

    public Guid TemplateFunctionBlockId { get; }

    public int InstanceId { get; }

    public uint CurrentTime { get; }

    public DateTime CurrentDateTime { get; }
}
