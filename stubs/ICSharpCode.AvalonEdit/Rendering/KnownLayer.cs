// Stand-in for AvalonEdit's KnownLayer: the layers of a TextView, from back to front.
namespace ICSharpCode.AvalonEdit.Rendering;

public enum KnownLayer
{
    Selection,
}
