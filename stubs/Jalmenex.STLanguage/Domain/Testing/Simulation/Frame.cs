// Stand-in for the ST language library's simulator: the variables one running unit sees.
using StParser.Statements;

namespace Jalmenex.STLanguage.Domain.Testing.Simulation;

/// <summary>A unit the simulator can run: its name, its source file and its syntax.</summary>
internal sealed record SimulatedUnit(string Name, string SourceFileId, PouStatement Pou);

/// <summary>
/// The variables of one running function call or FB instance, by name (any case), and the FB
/// instances it declares.
/// </summary>
internal sealed class Frame
{
    public Frame(SimulatedUnit unit)
    {
        Unit = unit;
    }

    public SimulatedUnit Unit { get; }

    public Dictionary<string, Cell> Variables { get; } = new(StringComparer.OrdinalIgnoreCase);

    public Dictionary<string, Frame> Instances { get; } = new(StringComparer.OrdinalIgnoreCase);
}
