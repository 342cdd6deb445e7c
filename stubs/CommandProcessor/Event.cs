// Stand-in for the host's command-processing library: the base of every event published to or by the host.
namespace CommandProcessor;

/// <summary>Something that happened, published through an <see cref="IEventAggregator"/>; each kind is a subclass.</summary>
public abstract class Event
{
}
