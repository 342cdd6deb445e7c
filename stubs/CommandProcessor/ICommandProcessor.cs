// Stand-in for the host's command-processing library: anything that handles commands.
namespace CommandProcessor;

public interface ICommandProcessor
{
    CommandResult Handle(Command command);
}
