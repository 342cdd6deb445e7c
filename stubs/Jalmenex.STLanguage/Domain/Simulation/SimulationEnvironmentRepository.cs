// Stand-in for the ST language library's simulator: the in-memory store of simulation environments.
namespace Jalmenex.STLanguage.Domain.Simulation;

public sealed class SimulationEnvironmentRepository : ISimulationEnvironmentRepository
{
    private readonly Dictionary<string, SimulationEnvironment> _environments = new(StringComparer.OrdinalIgnoreCase);

    public SimulationEnvironment? LoadBySourceFileId(string sourceFileId) =>
        _environments.GetValueOrDefault(sourceFileId);

    public void Store(SimulationEnvironment environment) => _environments[environment.SourceFileId] = environment;

    public void RemoveBySourceFileId(string sourceFileId) => _environments.Remove(sourceFileId);

    public void Clear() => _environments.Clear();
}
