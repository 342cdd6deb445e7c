// Stand-in for AvalonEdit's ITextAreaInputHandler: a handler of a TextArea's input that can be attached and detached.
namespace ICSharpCode.AvalonEdit.Editing;

public interface ITextAreaInputHandler
{
    TextArea TextArea { get; }

    void Attach();

    void Detach();
}
