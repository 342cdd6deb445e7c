/*
 * Returns the trimmed text of one source line for display. It is prefixed with the unit's name
 * when the line belongs to a file other than the caller's.
 */
using System;
using Jalmenex.STLanguage.Domain.Compilation;

namespace Jalmenex.STEditor.ApplicationLayer;

internal class SourceCodeSelectionService : ISourceCodeSelectionService {
    private readonly IGetSourceCodeFromEditor _getSourceCodeFromEditor;
    private readonly IUnitRepository _unitRepository;

    public SourceCodeSelectionService(
        IUnitRepository unitRepository, IGetSourceCodeFromEditor getSourceCodeFromEditor) {
        _getSourceCodeFromEditor = getSourceCodeFromEditor;
        _unitRepository = unitRepository;
    }

    public string SelectLineFromTextLocation(int lineNumber, string sourceFile, string callerSourceFile) {
        var currentLine = _getSourceCodeFromEditor.GetTextByLineNumber(lineNumber, sourceFile).Trim();
        // The unit lookup runs even when the name goes unused, so an unknown file id throws
        // InvalidOperationException in both cases.
        var name = _unitRepository.LoadBySourceFileId(sourceFile)?.Name ?? throw new InvalidOperationException();

        if (callerSourceFile != sourceFile) {
            // For example, unit name MAIN with the line "x := 1;" from another file gives "MAIN: x
            // := 1;".
            return name + ": " + currentLine;
        }

        return currentLine;
    }
}
