/*
 * Public contract for putting one value into the given selections, which the parameter name scopes
 * to other files.
 */
using Jalmenex.STEditor.Editor;
using System.Collections.Generic;

namespace Jalmenex.STEditor.ApplicationLayer
{
    public interface IEditSourceCodeSelectionsService
    {
        void UpdateSelectionsWithValue(IEnumerable<TextSelectionsInFile> otherFilesSegments, string value);
    }
}
