// Stand-in for AvalonEdit's VisualLineElementGenerator: puts its own elements into the visual lines of a TextView.
namespace ICSharpCode.AvalonEdit.Rendering;

public abstract class VisualLineElementGenerator
{
    /// <summary>The line being built; set between StartGeneration and FinishGeneration.</summary>
    protected ITextRunConstructionContext CurrentContext { get; private set; } = null!;

    public virtual void StartGeneration(ITextRunConstructionContext context) =>
        CurrentContext = context ?? throw new ArgumentNullException(nameof(context));

    public virtual void FinishGeneration() => CurrentContext = null!;

    /// <summary>The first offset at or after startOffset where the generator wants an element, or -1 for none.</summary>
    public abstract int GetFirstInterestedOffset(int startOffset);

    /// <summary>The element for the text at the offset, or null to leave the text as it is.</summary>
    public abstract VisualLineElement? ConstructElement(int offset);
}
