// Stand-in for AvalonEdit's IBackgroundRenderer: draws behind the text of a TextView, on one layer.
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Rendering;

public interface IBackgroundRenderer
{
    KnownLayer Layer { get; }

    void Draw(TextView textView, DrawingContext drawingContext);
}
