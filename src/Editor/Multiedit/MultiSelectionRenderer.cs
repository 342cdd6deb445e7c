/*
 * Paints all multi-edit segments as one background. Draw runs each segment through a
 * BackgroundGeometryBuilder and fills the result with a translucent brush outlined by a dotted
 * pen. The segment collection belongs to the owner, so filling or clearing it and then
 * invalidating the selection layer changes what is drawn.
 */
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace Jalmenex.STEditor.Editor.Multiedit;

internal sealed class MultiSelectionRenderer : IBackgroundRenderer
{
    private static readonly Brush backgroundBrush = CreateBackgroundBrush();

    private static readonly Pen activeBorderPen = CreateBorderPen();

    public KnownLayer Layer { get; set; } = KnownLayer.Selection;

    public MultiSelectionRenderer(TextSegmentCollection<TextSegment> segments)
    {
        SelectionSegments = segments;
    }

    private static Brush CreateBackgroundBrush()
    {
        var brush = new SolidColorBrush(Colors.LimeGreen)
        {
            Opacity = 0.4
        };
        // Freezing makes the shared static brush immutable, so WPF can reuse the one instance on
        // every draw.
        brush.Freeze();
        return brush;
    }

    private static Pen CreateBorderPen()
    {
        var pen = new Pen(Brushes.Black, 1)
        {
            DashStyle = DashStyles.Dot
        };
        // Frozen for the same reason as the brush: a single immutable pen serves every renderer.
        pen.Freeze();
        return pen;
    }
    public TextSegmentCollection<TextSegment> SelectionSegments { get; set; }


    public void Draw(TextView textView, DrawingContext drawingContext)
    {
        BackgroundGeometryBuilder geoBuilder = new BackgroundGeometryBuilder();
        geoBuilder.AlignToWholePixels = true;
        geoBuilder.BorderThickness = activeBorderPen != null ? activeBorderPen.Thickness : 0;

        // With any other layer the renderer draws nothing.
        if (Layer == KnownLayer.Selection)
        {
            foreach (var segment in SelectionSegments)
            {
                geoBuilder.AddSegment(textView, segment);
            }

            drawingContext.DrawGeometry(backgroundBrush, activeBorderPen, geoBuilder.CreateGeometry());
        }
    }
}
