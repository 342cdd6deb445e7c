// Stand-in for the ST language library's simulator: ids of simulated function block instances.
namespace Jalmenex.STLanguage.Domain.Simulation;

/// <summary>Hands out instance ids 1, 2, 3, ... since the last Reset.</summary>
public sealed class FbInstanceIdGenerator
{
    private int _lastId;

    public void Reset() => _lastId = 0;

    public int GenerateNextId() => ++_lastId;
}
