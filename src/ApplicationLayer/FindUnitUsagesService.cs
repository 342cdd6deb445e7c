/*
 * Finds where units are used. For a function these are the symbols that invoke it by name. For a
 * function block they are the symbols that declare instances of it by template name. Each result
 * pairs the unit's source file id with those symbols and the editor text at each symbol's line.
 * FindUnitInvocations does this for several file ids and picks the lookup by unit type.
 */
using Jalmenex.STLanguage.Domain.Compilation;

namespace Jalmenex.STEditor.ApplicationLayer;

public class FindUnitUsagesService
{
    private readonly IGetSourceCodeFromEditor _getSourceCodeFromEditor;
    private readonly IUnitRepository _unitRepository;

    public FindUnitUsagesService(IUnitRepository unitRepository,
        IGetSourceCodeFromEditor getSourceCodeFromEditor)
    {
        _unitRepository = unitRepository;
        _getSourceCodeFromEditor = getSourceCodeFromEditor;
    }

    /// <summary>
    /// An unknown source file id throws UnitNotFoundException.
    /// </summary>
    public UnitInvocationData FindFunctionUsages(string sourceFileId)
    {
        var unit = _unitRepository.LoadBySourceFileId(sourceFileId);

        if(unit == null)
        {
            throw new UnitNotFoundException();
        }

        // The symbols are fixed in a list, but the line texts are a deferred Select over it. The
        // editor is therefore read only when that sequence is enumerated.
        var symbols = _unitRepository.GetFunctionInvocationSymbolsByName(unit.Name).ToList();

        var lines = symbols.Select(s => _getSourceCodeFromEditor.GetTextByLineNumber(s.Line, s.ParentSourceFileId));

        return new UnitInvocationData(unit.SourceFileId, symbols, lines);
    }

    public UnitInvocationData FindFunctionBlockUsages(string sourceFileId)
    {
        var unit = _unitRepository.LoadBySourceFileId(sourceFileId);

        if(unit == null)
        {
            throw new UnitNotFoundException();
        }

        // Usages of a function block are declaration symbols whose template name equals the unit's
        // name.
        var symbols = _unitRepository.GetFunctionBlockDeclarationSymbolsByTemplateName(unit.Name).ToList();

        var lines = symbols.Select(s => _getSourceCodeFromEditor.GetTextByLineNumber(s.Line, s.ParentSourceFileId));

        return new UnitInvocationData(unit.SourceFileId, symbols, lines);
    }

    public IEnumerable<UnitInvocationData> FindUnitInvocations(IEnumerable<string> sourceFileIds)
    {
        var unitInvocationData = new List<UnitInvocationData>();
        // Empty input returns an empty list. An id that is not found throws, and results gathered
        // so far are not returned.
        foreach(var sourceFileId in sourceFileIds)
        {
            var unit = _unitRepository.LoadBySourceFileId(sourceFileId)
                   ?? throw new UnitNotFoundException();

            // Unit types other than function and function block throw NotSupportedException.
            var symbols = unit.Type switch
            {
                UnitType.Function => _unitRepository.GetFunctionInvocationSymbolsByName(unit.Name).ToList(),
                UnitType.FunctionBlock => _unitRepository.GetFunctionBlockDeclarationSymbolsByTemplateName(unit.Name)
                                                         .ToList(),
                _ => throw new NotSupportedException()
            };

            var lines =
                symbols.Select(s => _getSourceCodeFromEditor.GetTextByLineNumber(s.Line, s.ParentSourceFileId));

            unitInvocationData.Add(new UnitInvocationData(unit.SourceFileId, symbols, lines));
        }

        return unitInvocationData;
    }
}
