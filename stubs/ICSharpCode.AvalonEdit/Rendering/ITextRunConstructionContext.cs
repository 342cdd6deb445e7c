// Stand-in for AvalonEdit's ITextRunConstructionContext: what an element generator sees of the line being built.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering;

public interface ITextRunConstructionContext
{
    TextDocument Document { get; }

    VisualLine VisualLine { get; }
}
