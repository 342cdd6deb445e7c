/*
 * Lists the ids of units found with errors before export.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jalmenex.STEditor.ApplicationLayer.BoundaryObjects
{
    public sealed class VerifyUnitBeforeExportingResponce
    {
        public IReadOnlyList<string> ErrorUnitIds { get; }

        public VerifyUnitBeforeExportingResponce(IEnumerable<string> unitsWithErrors)
        {
            // ToArray enumerates the input once and keeps a snapshot, so later changes to the
            // source sequence are not seen.
            ErrorUnitIds = unitsWithErrors.ToArray();
        }
    }
}
