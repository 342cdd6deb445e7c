// Stand-in for the host's command-processing library: the base of every command result.
namespace CommandProcessor;

/// <summary>What an <see cref="ICommandProcessor"/> gives back for a command; each kind of outcome is a subclass.</summary>
public abstract class CommandResult
{
}
