// Stand-in for the host's ST-context message library: the usages of a unit.
using CommandProcessor;

namespace STContext.Messages.CommandResults;

/// <summary>The usages found; the sequence is read once, when the result is made.</summary>
public sealed class GetUnitUsagesResult : CommandResult
{
    public GetUnitUsagesResult(IEnumerable<CompilationUnitUsage> usages)
    {
        Usages = usages.ToArray();
    }

    public IReadOnlyList<CompilationUnitUsage> Usages { get; }
}
