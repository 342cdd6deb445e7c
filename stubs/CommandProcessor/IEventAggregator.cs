// Stand-in for the host's command-processing library: the host's channel for events.
namespace CommandProcessor;

public interface IEventAggregator
{
    void Publish(Event @event);
}
