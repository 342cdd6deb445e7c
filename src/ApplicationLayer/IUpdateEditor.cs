/*
 * Pushes a list of program errors into the editor of one source file.
 */
using StParser;
using System.Collections.Generic;

namespace Jalmenex.STEditor.ApplicationLayer
{
    public interface IUpdateEditor
    {
        void UpdateErrors(IEnumerable<ProgramError> errors, string sourceFileId);
    }
}
