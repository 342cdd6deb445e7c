// Stand-in for the host's ST-context message library: one input or output pin of a function or function block.
namespace STContext.Messages;

/// <summary>A pin: its name, its ST type name, whether it is an input (otherwise an output) and its description.</summary>
public sealed class PinData
{
    public PinData(string name, string type, bool isInput, string description)
    {
        Name = name;
        Type = type;
        IsInput = isInput;
        Description = description;
    }

    public string Name { get; }

    public string Type { get; }

    public bool IsInput { get; }

    public string Description { get; }
}
