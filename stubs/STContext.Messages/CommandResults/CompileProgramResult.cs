// Stand-in for the host's ST-context message library: the networks of a compiled program.
using CommandProcessor;

namespace STContext.Messages.CommandResults;

/// <summary>One network per compiled unit; the sequence is read once, when the result is made.</summary>
public sealed class CompileProgramResult : CommandResult
{
    public CompileProgramResult(IEnumerable<NetworkData> networks)
    {
        Networks = networks.ToArray();
    }

    public IReadOnlyList<NetworkData> Networks { get; }
}
