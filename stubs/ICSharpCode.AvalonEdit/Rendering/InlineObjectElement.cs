// Stand-in for AvalonEdit's InlineObjectElement: a WPF element shown in place of a range of the document.
using System.Windows;

namespace ICSharpCode.AvalonEdit.Rendering;

public class InlineObjectElement : VisualLineElement
{
    public InlineObjectElement(int documentLength, UIElement element) : base(1, documentLength)
    {
        Element = element ?? throw new ArgumentNullException(nameof(element));
    }

    public UIElement Element { get; }
}
