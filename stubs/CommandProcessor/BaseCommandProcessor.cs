// Stand-in for the host's command-processing library: the base class of a command processor.
namespace CommandProcessor;

/// <summary>
/// Passes every command to <see cref="HandleCommand"/>. It catches nothing: an exception thrown by
/// the subclass reaches the caller of <see cref="Handle"/>.
/// </summary>
public abstract class BaseCommandProcessor : ICommandProcessor
{
    public CommandResult Handle(Command command)
    {
        ArgumentNullException.ThrowIfNull(command);
        return HandleCommand(command);
    }

    protected abstract CommandResult HandleCommand(Command command);
}
