// Stand-in for AvalonEdit's ITextSource: read access to a text (a document, or the text of one change).
namespace ICSharpCode.AvalonEdit.Document;

public interface ITextSource
{
    string Text { get; }
}

internal sealed class StringTextSource(string text) : ITextSource
{
    public string Text { get; } = text;
}
