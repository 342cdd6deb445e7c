// Stand-in for the ST language library's simulator: runs one simulation step of a unit.
using Jalmenex.STLanguage.Domain.BoundaryObjects;

namespace Jalmenex.STLanguage.Domain.Simulation;

/// <summary>
/// Runs one step of a unit over the variables of data's environment. A fault of the user's program
/// throws SimulationException; the environment then tells the unit and line.
/// </summary>
public interface ISimulateService
{
    void SimulateFunction(SimulationData data, string sourceFileId);

    void SimulateFunctionBlock(SimulationData data, string sourceFileId, int fbInstanceId);
}
