/*
 * Reads the text of one line, by number, from a source file's editor.
 */
namespace Jalmenex.STEditor.ApplicationLayer
{
    public interface IGetSourceCodeFromEditor
    {
        string GetTextByLineNumber(int lineNumber, string sourceFileId);
    }
}
