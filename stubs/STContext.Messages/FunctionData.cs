// Stand-in for the host's ST-context message library: a function as the host sees it.
namespace STContext.Messages;

/// <summary>
/// A function with its source, documentation and pins. <see cref="InvokedUnitIds"/> lists the units it
/// uses, or is null when they are not known.
/// </summary>
public sealed class FunctionData
{
    public FunctionData(Guid id, string name, string sourceCode, DocumentationData documentation,
        IReadOnlyList<PinData> pins, IReadOnlyList<Guid>? invokedUnitIds)
    {
        Id = id;
        Name = name;
        SourceCode = sourceCode;
        Documentation = documentation;
        Pins = pins;
        InvokedUnitIds = invokedUnitIds;
    }

    public Guid Id { get; }

    public string Name { get; }

    public string SourceCode { get; }

    public DocumentationData Documentation { get; }

    public IReadOnlyList<PinData> Pins { get; }

    public IReadOnlyList<Guid>? InvokedUnitIds { get; }
}
