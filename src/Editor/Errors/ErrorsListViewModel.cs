/*
 * Backs the errors list. Errors are kept split into those of this editor's source file and those
 * of other files, and the view shows either only the local ones or the local ones followed by the
 * others, as SelectedFilteringIndex chooses. Compilation errors are read from the compilation
 * module at construction and on each ErrorsChangedMessage. Simulation errors arrive through
 * SimulationErrorsChangedMessage and are first merged into the SimulationErrorCollection. Either
 * kind of update replaces both lists and rebuilds the shown collection. A navigation command hands
 * the clicked error's position and file to the navigation service.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Jalmenex.STLanguage.Application.BoundaryObjects;
using Jalmenex.STLanguage.Application.Compilation;
using Jalmenex.STEditor.ApplicationLayer;
using Jalmenex.STEditor.Infrastructure.Adapters;
using Jalmenex.STEditor.Messages;
using Jalmenex.STEditor.SourceModel;
using StParser;
using ErrorsChangedMessage = Jalmenex.STEditor.Messages.ErrorsChangedMessage;

namespace Jalmenex.STEditor.Editor.Errors
{
    internal class ErrorsListViewModel : ObservableRecipient
    {
        /// <summary>
        /// Compared with each error's SourceFileId to decide what counts as local, and passed to
        /// navigation as the file being navigated from.
        /// </summary>
        private readonly string _sourceFile;
        private readonly ICompilationModule _compilationModule;
        private readonly ICodeNavigationService _codeNavigationService;
        private readonly ISourceFileUserNameService _sourceFileUserNameService;
        private readonly SimulationErrorCollection _simulationErrorCollection;

        /// <summary>
        /// Materialized arrays, replaced whole on each update, so their Count feeds the count
        /// message directly.
        /// </summary>
        private IList<ProgramErrorViewModel> _sourceFileErrors;
        private IList<ProgramErrorViewModel> _otherFilesErrors;
        /// <summary>
        /// A new collection is built on every change rather than the old one being edited, so the
        /// setter's notifications are what refresh the view.
        /// </summary>
        private ObservableCollection<ProgramErrorViewModel> _errors;
        /// <summary>
        /// Value 1 shows only local errors, and any other value shows all of them.
        /// </summary>
        private int _selectedFilteringIndex;

        /// <summary>
        /// Bound to row clicks, with a ProgramErrorViewModel as its parameter.
        /// </summary>
        public System.Windows.Input.ICommand ErrorNavagiationCommand { get; }

        public ObservableCollection<ProgramErrorViewModel> Errors
        {
            get => _errors;
            private set
            {
                _errors = value;
                OnPropertyChanged();
                // The count text depends on the shown list and the filter, so it is re-raised
                // together with Errors.
                OnPropertyChanged(nameof(CurrentErrorsCountMessage));
            }
        }

        public int SelectedFilteringIndex
        {
            get => _selectedFilteringIndex;
            set
            {
                // Setting the same index again skips rebuilding the collection.
                if (_selectedFilteringIndex == value)
                {
                    return;
                }

                _selectedFilteringIndex = value;
                Errors = SelectShownErrors();
            }
        }

        public string CurrentErrorsCountMessage 
        {
            get
            {
                // With no errors at all, the no-errors text is shown whatever the filter is.
                if (TotalErrorsCount == 0)
                {
                    return Properties.Resources.NoErrors;
                }

                // For example, with 3 local and 2 other errors, the local filter formats 3 of 5,
                // while showing all formats 5 of 5.
                return string.Format(Properties.Resources.ErrorNumberOfTotal, 
                    IsShowingOnlyLocal? _sourceFileErrors.Count : TotalErrorsCount, 
                    TotalErrorsCount);
            }
        }

        public ErrorsListViewModel(string sourceFile,
            ICompilationModule compilationModule,
            ICodeNavigationService codeNavigationService,
            ISourceFileUserNameService sourceFileUserNameService,
            IMessenger messenger,
            SimulationErrorCollection simulationErrorCollection)
        {
            _sourceFile = sourceFile;
            _compilationModule = compilationModule;
            // The recipient-typed overload hands this instance to the lambda as r, so the handlers
            // run as methods of this view model.
            messenger.Register<ErrorsListViewModel, ErrorsChangedMessage>(this, (r, m) => r.OnCompilationErrorsChanged(m));
            messenger.Register<ErrorsListViewModel, SimulationErrorsChangedMessage>(this, (r, m) => r.OnSimulationErrorsChanged(m));
            _codeNavigationService = codeNavigationService;
            _sourceFileUserNameService = sourceFileUserNameService;
            _simulationErrorCollection = simulationErrorCollection;

            // The initial lists come from the compilation errors only.
            var (sourceFileProgramErrors, otherFilesProgramErrors) = SplitErrorsByLocalSourceFile(_compilationModule.Errors);

            _sourceFileErrors = SelectErrors(sourceFileProgramErrors).ToArray();
            _otherFilesErrors = SelectErrors(otherFilesProgramErrors).ToArray();

            // Set through the field, so no change notifications are raised during construction.
            _errors = SelectShownErrors();

            ErrorNavagiationCommand = new RelayCommand<ProgramErrorViewModel>(NavigateToError);
        }

        private void OnSimulationErrorsChanged(SimulationErrorsChangedMessage message)
        {
            // The stored simulation errors for the sending file are updated before they are read
            // back.
            _simulationErrorCollection.UpdateErrors(message.SourceFileId, message.Errors);

            // ToList fixes the local set, so Except subtracts the same errors that are shown as
            // local; Except also drops duplicates among the others.
            var sourceFileProgramErrors = _simulationErrorCollection.GetErrorsByOwnerSourceFileId(_sourceFile).ToList();
            var otherFilesProgramErrors = _simulationErrorCollection.GetAllErrors().Except(sourceFileProgramErrors);

            UpdateErrors(sourceFileProgramErrors, otherFilesProgramErrors);
        }

        private void OnCompilationErrorsChanged(ErrorsChangedMessage _)
        {
            var (sourceFileProgramErrors, otherFilesProgramErrors) = SplitErrorsByLocalSourceFile(_compilationModule.Errors);
            
            UpdateErrors(sourceFileProgramErrors, otherFilesProgramErrors);
        }

        private void UpdateErrors(IEnumerable<ProgramError> sourceFileErrors, IEnumerable<ProgramError> otherFilesErrors)
        {
            // ToArray runs the projection and the friendly-name lookups once, not on every
            // enumeration.
            _sourceFileErrors = SelectErrors(sourceFileErrors).ToArray();
            _otherFilesErrors = SelectErrors(otherFilesErrors).ToArray();

            Errors = SelectShownErrors();
        }

        /// <summary>
        /// Splits by exact string match of SourceFileId against this editor's file; any other id,
        /// null included, goes to the other files.
        /// </summary>
        private (IList<ProgramError> sourceFileProgramErrors, IList<ProgramError> otherFileProgramErrors) SplitErrorsByLocalSourceFile(IEnumerable<ProgramError> errors)
        {
            var sourceFileErrors = new List<ProgramError>();
            var otherFilesErrors = new List<ProgramError>();
            foreach (var error in errors)
            {
                if (error.SourceFileId == _sourceFile)
                {
                    sourceFileErrors.Add(error);
                    continue;
                }

                otherFilesErrors.Add(error);
            }

            return (sourceFileErrors, otherFilesErrors);
        }

        private void NavigateToError(ProgramErrorViewModel error)
        {
            // Errors without a source file have nowhere to navigate to, so the click is ignored.
            if (error == null || string.IsNullOrWhiteSpace(error.SourceFile))
            {
                return;
            }

            _codeNavigationService.NavigateTo(
                NavigationData.FromCaretPosition(error.Line, error.Column),
                error.SourceFile,
                _sourceFile);
        }

        private IEnumerable<ProgramErrorViewModel> SelectErrors(IEnumerable<ProgramError> errors)
        {
            // Looks up a display name for every error's file, so errors of the same file ask the
            // service repeatedly.
            return errors.Select(e => new ProgramErrorViewModel(e.Line, e.Column, e.Message, e.SourceFileId, _sourceFileUserNameService.GetUserFriendlyName(e.SourceFileId)));
        }
        
        private ObservableCollection<ProgramErrorViewModel> SelectShownErrors()
        {
            if (IsShowingOnlyLocal)
            {
                return new ObservableCollection<ProgramErrorViewModel>(_sourceFileErrors);
            }

            return new ObservableCollection<ProgramErrorViewModel>(_sourceFileErrors.Concat(_otherFilesErrors));
        }

        private bool IsShowingOnlyLocal => _selectedFilteringIndex == 1;

        private int TotalErrorsCount =>
            _sourceFileErrors.Count + _otherFilesErrors.Count;
    }

    /// <summary>
    /// Immutable row for the list; SourceFile keeps the raw id used for navigation, while
    /// DocumentName is for display.
    /// </summary>
    class ProgramErrorViewModel
    {
        public ProgramErrorViewModel(int line, int column, string message, string sourceFile, string documentName)
        {
            Line = line;
            Column = column;
            Message = message;
            SourceFile = sourceFile;
            DocumentName = documentName;
        }
        
        public int Line { get; }
        public int Column { get; }
        public string Message { get; }
        public string DocumentName { get; }
        public string SourceFile { get; }
    }
}
