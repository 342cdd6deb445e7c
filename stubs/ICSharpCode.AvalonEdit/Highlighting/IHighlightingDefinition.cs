// Stand-in for AvalonEdit's IHighlightingDefinition: a syntax highlighting.
namespace ICSharpCode.AvalonEdit.Highlighting;

public interface IHighlightingDefinition
{
}
