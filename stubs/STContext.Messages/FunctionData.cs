// Stand-in for the host's ST-context message library: a function as the host sees it.
namespace STContext.Messages;

/// <summary>
/// A function with its source and documentation. <see cref="InvokedUnitIds"/> lists the units it
/// uses, or is null when they are not known.
/// </summary>
public sealed class FunctionData
{
    public FunctionData(Guid id, string name, string sourceCode, DocumentationData documentation,
        IReadOnlyList<Guid>? invokedUnitIds)
    {
        Id = id;
        Name = name;
        SourceCode = sourceCode;
        Documentation = documentation;
        InvokedUnitIds = invokedUnitIds;
    }

    public Guid Id { get; }

    public string Name { get; }

    public string SourceCode { get; }

    public DocumentationData Documentation { get; }

    public IReadOnlyList<Guid>? InvokedUnitIds { get; }
}
