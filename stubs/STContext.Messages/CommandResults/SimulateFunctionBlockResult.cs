// Stand-in for the host's ST-context message library: the outcome of one step of a function block instance.
using CommandProcessor;

namespace STContext.Messages.CommandResults;

/// <summary>
/// <see cref="Variables"/> maps lower-case variable names to their values after the step. <see cref="Data"/> is
/// extra data for the host; the editor always sends it empty.
/// </summary>
public sealed class SimulateFunctionBlockResult : CommandResult
{
    public SimulateFunctionBlockResult(Dictionary<string, object> variables, uint[] data)
    {
        Variables = variables;
        Data = data;
    }

    public Dictionary<string, object> Variables { get; }

    public uint[] Data { get; }
}
