// Stand-in for the ST language library's simulator: the input of one simulation step.
using Jalmenex.STLanguage.Domain.Simulation;

namespace Jalmenex.STLanguage.Domain.BoundaryObjects;

/// <summary>The environment to step, the step's time (ms) and its date and time.</summary>
public sealed class SimulationData
{
    public SimulationData(SimulationEnvironment environment, uint currentTime, DateTime currentDateTime)
    {
        Environment = environment;
        CurrentTime = currentTime;
        CurrentDateTime = currentDateTime;
    }

    public SimulationEnvironment Environment { get; }

    public uint CurrentTime { get; }

    public DateTime CurrentDateTime { get; }
}
