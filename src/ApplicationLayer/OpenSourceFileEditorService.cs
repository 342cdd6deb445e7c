/*
 * Opens an editor for a function or function block source file. Both public entry points share one
 * path. It checks that the unit exists, then runs the caller's view-creation action and navigates
 * the presenter. Finally it publishes the current redo and undo availability for the file, read
 * from the presenter's undo stack.
 */
using CommandProcessor;
using STContext.Messages.Events;
using Jalmenex.STLanguage.Application.BoundaryObjects;
using Jalmenex.STLanguage.Domain.Compilation;

namespace Jalmenex.STEditor.ApplicationLayer
{
    /// <summary>
    /// Bundles the caller's inputs. CreateViewCommand is invoked before the presenter navigates to
    /// NavigationData.
    /// </summary>
    public class OpenSourceFileEditorData
    {
        public string SourceFileId { get; }
        public IEditorPresenter EditorPresenter { get; }
        public Action CreateViewCommand { get; }
        public NavigationData NavigationData { get; }

        public OpenSourceFileEditorData(
            string sourceFileId, 
            Action createViewCommand,
            IEditorPresenter editorPresenter, 
            NavigationData navigationData)
        {
            SourceFileId = sourceFileId;
            CreateViewCommand = createViewCommand;
            EditorPresenter = editorPresenter;
            NavigationData = navigationData;
        }
    }
    
    internal class OpenSourceFileEditorService
    {
        private readonly IUnitRepository _unitRepository;
        private readonly IEventAggregator _eventAggregator;
        
        public OpenSourceFileEditorService(IUnitRepository unitRepository, IEventAggregator eventAggregator)
        {
            _unitRepository = unitRepository;
            _eventAggregator = eventAggregator;
        }

        public void OpenFunctionEditor(OpenSourceFileEditorData openSourceFileEditorData)
        {
            OpenSourceFileEditor(openSourceFileEditorData);
        }
        
        public void OpenFunctionBlockEditor(OpenSourceFileEditorData openSourceFileEditorData)
        {
            OpenSourceFileEditor(openSourceFileEditorData);
        }
    
        private void OpenSourceFileEditor(OpenSourceFileEditorData data)
        {
            var sourceFileId = data.SourceFileId;
            // An unknown id is rejected before any view is created, so a failure here has no side
            // effects.
            if (!_unitRepository.Contains(sourceFileId))
            {
                throw new ArgumentException($@"{sourceFileId} not found");
            }

            // The view must exist before navigation, so creation comes first.
            data.CreateViewCommand.Invoke();
            data.EditorPresenter.NavigateTo(data.NavigationData);

            // new Guid throws FormatException when the id is not a GUID string, and by then the
            // view is already created and navigated.
            var guid = new Guid(sourceFileId);
            _eventAggregator.Publish(new AvailabilityOfRedoChangedEvent(guid, data.EditorPresenter.EditorText.UndoStack.CanRedo));
            _eventAggregator.Publish(new AvailabilityOfUndoChangedEvent(guid, data.EditorPresenter.EditorText.UndoStack.CanUndo));
        }
    }
}
