// Stand-in for AvalonEdit's IHighlightingDefinition: a syntax highlighting, known here by its name only.
namespace ICSharpCode.AvalonEdit.Highlighting;

public interface IHighlightingDefinition
{
    string Name { get; }
}
