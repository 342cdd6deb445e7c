// Stand-in for the ST language library's simulator: the store of simulation environments.
namespace Jalmenex.STLanguage.Domain.Simulation;

public interface ISimulationEnvironmentRepository
{
    /// <summary>Null when there is none for that file.</summary>
    SimulationEnvironment? LoadBySourceFileId(string sourceFileId);

    /// <summary>Stores under the environment's SourceFileId, replacing any earlier one.</summary>
    void Store(SimulationEnvironment environment);

    void RemoveBySourceFileId(string sourceFileId);

    void Clear();
}
