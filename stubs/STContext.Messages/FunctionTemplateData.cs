// Stand-in for the host's ST-context message library: the template of a user function: id, documentation and pins.
namespace STContext.Messages;

public sealed class FunctionTemplateData
{
    public FunctionTemplateData(Guid id, DocumentationData documentation, IReadOnlyList<PinData> pins)
    {
        Id = id;
        Documentation = documentation;
        Pins = pins;
    }

    public Guid Id { get; }

    public DocumentationData Documentation { get; }

    public IReadOnlyList<PinData> Pins { get; }
}
