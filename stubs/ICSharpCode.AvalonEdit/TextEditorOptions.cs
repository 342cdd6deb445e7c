// Stand-in for AvalonEdit's TextEditorOptions: the options the editor view sets.
namespace ICSharpCode.AvalonEdit;

public class TextEditorOptions
{
    public bool ShowSpaces { get; set; }

    public bool ConvertTabsToSpaces { get; set; }
}
