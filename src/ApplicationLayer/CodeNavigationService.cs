/*
 * Moves the editor to a navigation target and, when that target lies in a different source file,
 * also asks the output adapter to open it as a function or a function block.
 * NavigateInOpenedEditor only attempts the in-editor jump. NavigateTo attempts the same jump first
 * and goes on only when it succeeded and the target is another file.
 */
using Jalmenex.STLanguage.Application;
using Jalmenex.STLanguage.Application.BoundaryObjects;
using Jalmenex.STLanguage.Domain.Compilation;

namespace Jalmenex.STEditor.ApplicationLayer;

internal class CodeNavigationService : ICodeNavigationService
{
    private readonly IOutputAdapter _outputAdapter;
    private readonly ISourceCodeNavigation _sourceCodeNavigation;
    private readonly IUnitRepository _unitRepository;

    public CodeNavigationService(IOutputAdapter outputAdapter,
        ISourceCodeNavigation sourceCodeNavigation,
        IUnitRepository unitRepository)
    {
        _outputAdapter = outputAdapter;
        _sourceCodeNavigation = sourceCodeNavigation;
        _unitRepository = unitRepository;
    }

    public void NavigateInOpenedEditor(NavigationData navigationData, string targetSourceFile) =>
        _sourceCodeNavigation.TryNavigateTo(navigationData, targetSourceFile);

    public void NavigateTo(NavigationData navigationData,
        string targetSourceFile,
        string callerSourceFile)
    {
        // The output adapter is asked only after a successful jump into a file other than the
        // caller's. A failed jump, or a jump within the caller's own file, stops here.
        if(!_sourceCodeNavigation.TryNavigateTo(navigationData, targetSourceFile)
           || targetSourceFile == callerSourceFile)
        {
            return;
        }

        // A target file with no loaded unit throws, and units that are neither functions nor
        // function blocks throw NotSupportedException.
        var unit = _unitRepository.LoadBySourceFileId(targetSourceFile)
               ?? throw new InvalidOperationException();

        switch(unit.Type)
        {
            case UnitType.Function:
                _outputAdapter.RequestNavigationToFunction(targetSourceFile, navigationData);
                break;
            case UnitType.FunctionBlock:
                _outputAdapter.RequestNavigationToFunctionBlock(targetSourceFile, navigationData);
                break;
            default:
                throw new NotSupportedException();
        }
    }
}
