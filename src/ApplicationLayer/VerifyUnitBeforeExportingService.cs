/*
 * Checks a unit, and every unit it invokes directly or through other units, for compile errors
 * before export. It returns the source file ids of those units that have any errors. The owner is
 * seeded into the visited set, so invocations that lead back to it do not list it twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalmenex.STEditor.ApplicationLayer.BoundaryObjects;
using Jalmenex.STLanguage.Domain.Compilation;

namespace Jalmenex.STEditor.ApplicationLayer;

internal class VerifyUnitBeforeExportingService {
    private readonly IUnitRepository _unitRepository;

    public VerifyUnitBeforeExportingService(IUnitRepository unitRepository) {
        _unitRepository = unitRepository;
    }

    public VerifyUnitBeforeExportingResponce Verify(string ownerUnitId) {
        var ownerUnit = _unitRepository.LoadBySourceFileId(ownerUnitId) ?? throw new InvalidOperationException();
        // ToArray runs the lazy walk once. For example, if owner A invokes B and C, and B also
        // invokes C, the walk yields B, C.
        CompilationUnit[] allNestedUnits = GetAllNestedUnits(ownerUnitId, new HashSet<CompilationUnit> { ownerUnit }).ToArray();
        // The owner comes first, so its id leads the result when it has errors.
        var units = Enumerable.Repeat(ownerUnit, 1).Concat(allNestedUnits);
        var filteredUnits = units.Where(item => item.Errors.Any());
        var unitIds = filteredUnits.Select(item => item.SourceFileId);
        return new VerifyUnitBeforeExportingResponce(unitIds);
    }

    /// <summary>
    /// Recursive depth-first walk; a unit already visited is skipped, so a unit invoked from
    /// several places is yielded once and a cycle of invocations ends the walk.
    /// </summary>
    IEnumerable<CompilationUnit> GetAllNestedUnits(string ownerUnitId, HashSet<CompilationUnit> visitedUnits) {
        var invoked = _unitRepository.LoadNestedInvokedUnits(ownerUnitId);
        
        foreach (var unit in invoked) {
            // Add returns false for a unit already in the set, judged by CompilationUnit equality.
            // That unit and its subtree are then skipped.
            if (!visitedUnits.Add(unit)) continue;
            yield return unit;

            foreach (var nested in GetAllNestedUnits(unit.SourceFileId, visitedUnits)) {
                yield return nested;
            }
        }
    }
}
