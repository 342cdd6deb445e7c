// Stand-in for AvalonEdit's BackgroundGeometryBuilder: builds the geometry of highlighted segments in a TextView.
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering;

public sealed class BackgroundGeometryBuilder
{
    private readonly List<Rect> _rects = new();

    /// <summary>Snaps the rectangles to whole pixels, offset by half the border thickness.</summary>
    public bool AlignToWholePixels { get; set; }

    public double BorderThickness { get; set; }

    public void AddSegment(TextView textView, ISegment segment) =>
        _rects.AddRange(GetRectsForSegment(textView, segment));

    /// <summary>The geometry of all segments added, or null when they cover nothing.</summary>
    public Geometry? CreateGeometry()
    {
        if (_rects.Count == 0)
            return null;

        var group = new GeometryGroup();
        foreach (var rect in _rects)
            group.Children.Add(new RectangleGeometry(AlignToWholePixels ? Align(rect) : rect));
        return group;
    }

    /// <summary>The rectangles the segment takes in the view (none where it is not laid out).</summary>
    public static IEnumerable<Rect> GetRectsForSegment(TextView textView, ISegment segment)
    {
        ArgumentNullException.ThrowIfNull(textView);
        ArgumentNullException.ThrowIfNull(segment);
        return textView.GetRectsForSegment(segment);
    }

    private Rect Align(Rect rect)
    {
        var half = BorderThickness / 2;
        return new Rect(new Point(Math.Round(rect.Left) + half, Math.Round(rect.Top) + half),
            new Point(Math.Round(rect.Right) + half, Math.Round(rect.Bottom) + half));
    }
}
