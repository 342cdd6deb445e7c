/*
 * Selects a line in a source file and returns a string result.
 */
namespace Jalmenex.STEditor.ApplicationLayer
{
    public interface ISourceCodeSelectionService
    {
        string SelectLineFromTextLocation(int lineNumber, string sourceFile, string callerSourceFile);
    }
}
