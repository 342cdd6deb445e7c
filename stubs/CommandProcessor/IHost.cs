// Stand-in for the host's command-processing library: the marker of a component that the host loads.
namespace CommandProcessor;

/// <summary>Marks a component the host loads and sends commands to; it has no members.</summary>
public interface IHost
{
}
