// Stand-in for the host's ST-context message library: one compiled network of the program.
namespace STContext.Messages;

/// <summary>Network <see cref="Number"/>, compiled from the unit <see cref="UnitName"/> in <see cref="SourceFileId"/>.</summary>
public sealed class NetworkData
{
    public NetworkData(int number, Guid sourceFileId, string unitName, IReadOnlyList<string> instructions)
    {
        Number = number;
        SourceFileId = sourceFileId;
        UnitName = unitName;
        Instructions = instructions;
    }

    public int Number { get; }

    public Guid SourceFileId { get; }

    public string UnitName { get; }

    public IReadOnlyList<string> Instructions { get; }
}
