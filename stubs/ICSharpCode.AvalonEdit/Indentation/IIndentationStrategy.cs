// Stand-in for AvalonEdit's IIndentationStrategy: sets the indentation of a line, as the text area does after Enter.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Indentation;

public interface IIndentationStrategy
{
    void IndentLine(TextDocument document, DocumentLine line);
}
