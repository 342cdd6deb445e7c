// Stand-in for AvalonEdit's TextView: the part of the text area that shows the document.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering;

/// <summary>
/// This stand-in lays out no text: VisualLines stays empty and the element generators are kept but not run. Its
/// background renderers draw on every render, back layers first.
/// </summary>
public class TextView : FrameworkElement
{
    public TextView()
    {
        ElementGenerators = RedrawnOnChange(new ObservableCollection<VisualLineElementGenerator>());
        BackgroundRenderers = RedrawnOnChange(new ObservableCollection<IBackgroundRenderer>());
    }

    public IList<VisualLineElementGenerator> ElementGenerators { get; }

    public IList<IBackgroundRenderer> BackgroundRenderers { get; }

    public ReadOnlyCollection<VisualLine> VisualLines => ReadOnlyCollection<VisualLine>.Empty;

    public void InvalidateLayer(KnownLayer knownLayer) => InvalidateVisual();

    public void Redraw() => InvalidateVisual();

    /// <summary>The screen rectangles of a segment: none, as no text is laid out.</summary>
    internal IEnumerable<Rect> GetRectsForSegment(ISegment segment) => Enumerable.Empty<Rect>();

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        foreach (var renderer in BackgroundRenderers.OrderBy(renderer => renderer.Layer).ToArray())
            renderer.Draw(this, drawingContext);
    }

    private ObservableCollection<T> RedrawnOnChange<T>(ObservableCollection<T> collection)
    {
        collection.CollectionChanged += (_, _) => Redraw();
        return collection;
    }
}
