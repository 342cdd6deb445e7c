// Stand-in for AvalonEdit's HighlightingManager: the shared resolver handed to the xshd loader.
namespace ICSharpCode.AvalonEdit.Highlighting;

public sealed class HighlightingManager : IHighlightingDefinitionReferenceResolver
{
    private HighlightingManager()
    {
    }

    public static HighlightingManager Instance { get; } = new();
}
