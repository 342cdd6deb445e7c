/*
 * Holds the bindable state of one editor for a single compilation unit. The properties the view
 * observes raise a change notification on every assignment, while the caret position is a plain
 * property and the command and unit id are fixed at construction.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Jalmenex.STEditor.Editor.Behaviors;
using ICSharpCode.AvalonEdit.Document;
using CommunityToolkit.Mvvm.ComponentModel;
using StParser;

namespace Jalmenex.STEditor.Infrastructure.Adapters;

public sealed class EditorViewModel : ObservableRecipient
{
    private IReadOnlyCollection<ProgramError> _errors;
    private ObservableCollection<TextSegment> _multiEditSelections = new();
    private TextLocation _navigateToLocation;
    private SelectionPosition _textSelection;
    private bool _isReadOnly;

    public EditorViewModel(string compilationUnitId, ICommand editionCompletedCommand, IEnumerable<ProgramError> errors)
    {
        // Copied with ToList, so later changes to the passed sequence do not reach the view model;
        // only assigning Errors replaces the list.
        _errors = errors.ToList();
        CompilationUnitId = compilationUnitId;
        EditionCompletedCommand = editionCompletedCommand;
    }

    public bool IsReadOnly
    {
        get => _isReadOnly;
        set
        {
            _isReadOnly = value;
            OnPropertyChanged();
        }
    }

    public IReadOnlyCollection<ProgramError> Errors
    {
        get => _errors;
        set
        {
            _errors = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<TextSegment> MultiEditSelections
    {
        get => _multiEditSelections;
        set
        {
            _multiEditSelections = value;
            OnPropertyChanged();
        }
    }

    public TextLocation NavigateToLocation
    {
        get => _navigateToLocation;
        // The setters notify even when the new value equals the old one, so assigning the same
        // location again still signals the view.
        set
        {
            _navigateToLocation = value;
            OnPropertyChanged();
        }
    }


    public SelectionPosition TextSelection
    {
        get => _textSelection;
        set
        {
            _textSelection = value;
            OnPropertyChanged();
        }
    }


    public int CaretPosition { get; set; }

    public ICommand EditionCompletedCommand { get; }

    /// <summary>
    /// Read by EditorPresenterManager to report which compilation units have presenters in its
    /// collection.
    /// </summary>
    internal string CompilationUnitId { get; }
}
