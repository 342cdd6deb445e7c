// Stand-in for AvalonEdit's VisualLineElement: a piece of a visual line standing for a range of the document.
namespace ICSharpCode.AvalonEdit.Rendering;

public abstract class VisualLineElement
{
    protected VisualLineElement(int visualLength, int documentLength)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(visualLength);
        ArgumentOutOfRangeException.ThrowIfNegative(documentLength);
        VisualLength = visualLength;
        DocumentLength = documentLength;
    }

    /// <summary>The number of columns the element takes on screen.</summary>
    public int VisualLength { get; }

    /// <summary>The number of document characters it stands for.</summary>
    public int DocumentLength { get; }
}
