// Stand-in for the host's ST-context message library: a simulation step stopped by a run-time error in the unit.
using CommandProcessor;

namespace STContext.Messages.CommandResults;

/// <summary>The step stopped on a run-time error of the simulated unit; the editor shows that error in its own error list.</summary>
public sealed class MakeSimulationStepErrorResult : CommandResult
{
}
