/*
 * Removes a compilation unit from the editor side. It drops the editor presenter, removes the unit
 * from the compilation module, deletes the source document, and then sends an ErrorsChangedMessage
 * so error listeners can react.
 */
using CommunityToolkit.Mvvm.Messaging;
using DomainTemplates;
using Jalmenex.STEditor.Messages;
using Jalmenex.STLanguage.Application.Compilation;
using Jalmenex.STLanguage.Domain;
using Jalmenex.STLanguage.Domain.Compilation;

namespace Jalmenex.STEditor.ApplicationLayer
{
    internal class RemoveCompilationUnitService
    {
        private readonly ICompilationModule _compilationModule;
        private readonly IEditorPresenterManager _editorPresenterManager;
        private readonly IMessenger _messenger;
        private readonly ISourceDocumentRepository _sourceDocumentRepo;
        
        public RemoveCompilationUnitService(
            ICompilationModule compilationModule, 
            IEditorPresenterManager editorPresenterManager, 
            IMessenger messenger,
            ISourceDocumentRepository sourceDocumentRepo)
        {
            _compilationModule = compilationModule;
            _editorPresenterManager = editorPresenterManager;
            _messenger = messenger;
            _sourceDocumentRepo = sourceDocumentRepo;
        }
        
        /// <summary>
        /// Steps run in a fixed order: presenter, compilation unit, then source document, and the
        /// message goes last. The unit-updated handler is passed straight to the compilation
        /// module's RemoveUnit. ErrorsChangedMessage carries no data about which unit was removed.
        /// </summary>
        public void RemoveElementById(string sourceFileId, IDomainEventHandler<CompilationUnitUpdatedEvent> unitUpdatedEventHandler)
        {
            _editorPresenterManager.Remove(sourceFileId);
            _compilationModule.RemoveUnit(sourceFileId, unitUpdatedEventHandler);
            _sourceDocumentRepo.RemoveByFileId(sourceFileId);
            _messenger.Send(new ErrorsChangedMessage());
        }
    }
}
