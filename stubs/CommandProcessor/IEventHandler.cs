// Stand-in for the host's command-processing library: anything that receives the host's events.
namespace CommandProcessor;

public interface IEventHandler
{
    void Handle(Event @event);
}
