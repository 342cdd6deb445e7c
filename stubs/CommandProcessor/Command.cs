// Stand-in for the host's command-processing library: the base of every command a processor handles.
namespace CommandProcessor;

/// <summary>A request sent to an <see cref="ICommandProcessor"/>; each kind of request is a subclass.</summary>
public abstract class Command
{
}
