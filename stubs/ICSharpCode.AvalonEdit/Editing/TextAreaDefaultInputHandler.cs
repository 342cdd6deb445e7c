// Stand-in for AvalonEdit's TextAreaDefaultInputHandler: the text area's input handler, holding its mouse handler.
namespace ICSharpCode.AvalonEdit.Editing;

public class TextAreaDefaultInputHandler : ITextAreaInputHandler
{
    public TextAreaDefaultInputHandler(TextArea textArea)
    {
        TextArea = textArea ?? throw new ArgumentNullException(nameof(textArea));
        MouseSelection = new SelectionMouseHandler(textArea);
    }

    public TextArea TextArea { get; }

    /// <summary>The mouse handler (a SelectionMouseHandler).</summary>
    public ITextAreaInputHandler MouseSelection { get; }

    public void Attach() => MouseSelection.Attach();

    public void Detach() => MouseSelection.Detach();
}
