// Stand-in for AvalonEdit's HighlightingLoader: reads an .xshd highlighting definition.
using System.Xml;

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd;

public static class HighlightingLoader
{
    /// <summary>
    /// Reads the whole definition (malformed XML throws) and keeps the name of its SyntaxDefinition root; the rules
    /// are not kept, and the resolver is not asked.
    /// </summary>
    public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
    {
        ArgumentNullException.ThrowIfNull(reader);
        ArgumentNullException.ThrowIfNull(resolver);

        reader.MoveToContent();
        if (reader.NodeType != XmlNodeType.Element || reader.LocalName != "SyntaxDefinition")
            throw new XmlException($"Expected a SyntaxDefinition element, found '{reader.LocalName}'.");

        var name = reader.GetAttribute("name") ?? string.Empty;
        while (reader.Read())
        {
        }

        return new NamedHighlightingDefinition(name);
    }

    private sealed class NamedHighlightingDefinition(string name) : IHighlightingDefinition
    {
        public string Name { get; } = name;

        public override string ToString() => Name;
    }
}
