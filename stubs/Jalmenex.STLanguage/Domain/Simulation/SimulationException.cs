// Stand-in for the ST language library's simulator: a run-time fault of the simulated program.
namespace Jalmenex.STLanguage.Domain.Simulation;

public sealed class SimulationException : Exception
{
    public SimulationException(string message) : base(message)
    {
    }
}
