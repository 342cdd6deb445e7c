/*
 * Maps a source file identifier to a name for display.
 */
namespace Jalmenex.STEditor.SourceModel
{
    internal interface ISourceFileUserNameService
    {
        string GetUserFriendlyName(string sourceFile);
    }
}
