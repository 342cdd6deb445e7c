// Stand-in for the host's logic-context message library: the host's answer to a password check.
using CommandProcessor;

namespace ProgramRelayFbd.Messages.CommandResults.ST;

/// <summary>Whether the user gave the right password for the function or function block (or it has none).</summary>
public sealed class CheckProgramElementPasswordResult : CommandResult
{
    public CheckProgramElementPasswordResult(bool isPasswordCorrect)
    {
        IsPasswordCorrect = isPasswordCorrect;
    }

    public bool IsPasswordCorrect { get; }
}
