// Stand-in for the host's command-processing library: the result of a command that succeeded with nothing to return.
namespace CommandProcessor;

/// <summary>A command succeeded and has no data to give back; there is one shared instance.</summary>
public sealed class SuccessfulResult : CommandResult
{
    private SuccessfulResult()
    {
    }

    public static SuccessfulResult Instance { get; } = new();
}
