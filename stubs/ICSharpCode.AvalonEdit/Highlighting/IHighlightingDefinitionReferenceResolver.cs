// Stand-in for AvalonEdit's IHighlightingDefinitionReferenceResolver: finds a highlighting another one refers to.
namespace ICSharpCode.AvalonEdit.Highlighting;

public interface IHighlightingDefinitionReferenceResolver
{
}
