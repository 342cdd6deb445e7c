/*
 * Writes one value into text selections across several files, then recompiles those files while
 * the compilation unit update handler is registered. Update events raised during that compile are
 * therefore routed to the handler.
 */
using DomainTemplates;
using Jalmenex.STEditor.Editor;
using Jalmenex.STLanguage.Application.Compilation;
using Jalmenex.STLanguage.Domain.Compilation;

namespace Jalmenex.STEditor.ApplicationLayer;

internal class EditSourceCodeSelectionsService : IEditSourceCodeSelectionsService
{
    private readonly IEditSourceCode _editSourceCode;
    private readonly ICompilationModule _compilationModule;
    private readonly IDomainEventHandler<CompilationUnitUpdatedEvent> _compilationUnitUpdatedEventHandler;

    public EditSourceCodeSelectionsService(ICompilationModule compilationModule,
        IEditSourceCode editSourceCode,
        IDomainEventHandler<CompilationUnitUpdatedEvent> compilationUnitUpdatedEventHandler)
    {
        _compilationModule = compilationModule;
        _editSourceCode = editSourceCode;
        _compilationUnitUpdatedEventHandler = compilationUnitUpdatedEventHandler;
    }

    public void UpdateSelectionsWithValue(IEnumerable<TextSelectionsInFile> otherFilesSegments, string value)
    {
        // Materialized once because the selections are used twice: for the edit and for the list
        // of sources to update.
        var textSelectionsInFiles = otherFilesSegments.ToArray();
        _editSourceCode.EditSourceCode(textSelectionsInFiles, value);

        // The registration only covers the UpdateSources call. A delayed flush the handler has
        // already started still goes on after the registration is disposed.
        using(DomainEvents.RegisterHandler<CompilationUnitUpdatedEvent>(
                  @event => _compilationUnitUpdatedEventHandler.Handle(@event)))
        {
            _compilationModule.UpdateSources(textSelectionsInFiles.Select(item => item.SourceFile));
        }
    }
}
