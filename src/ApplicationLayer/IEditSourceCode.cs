/*
 * Internal contract that writes one string value into the given sets of text selections.
 */
using Jalmenex.STEditor.Editor;
using System.Collections.Generic;

namespace Jalmenex.STEditor.ApplicationLayer
{
    internal interface IEditSourceCode
    {
        void EditSourceCode(IEnumerable<TextSelectionsInFile> selections, string value);
    }
}
