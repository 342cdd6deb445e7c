/*
 * Turns <TimeArrayVariable>key</TimeArrayVariable> markers into inline controls for registered
 * time array view models that hold uint values. A click opens a dialog with one editable row per
 * element. CreateEditorViewModel builds the rows once per constructed element, and each click
 * reloads them from snapshots of Values and Fixation. An accepted dialog writes every row's fixed
 * flag and value back. This generator does not call AddControl or subscribe to PropertyChanged, so
 * clearing only empties the lookup.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows;
using ICSharpCode.AvalonEdit.Rendering;
using Jalmenex.STEditor.Infrastructure.Adapters.Converters;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
using Jalmenex.STEditor.Infrastructure.Adapters.Validation;
using StParser.Types;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation.ElementGenerators;

internal sealed class TimeArrayVariableElementGenerator : BaseLineElementGenerator
{
    /// <summary>
    /// Matches runs of characters other than digits, #, and T, D, H, M or S in either case; it is
    /// given to the dialog as its input pattern.
    /// </summary>
    private const string InputPattern = "[^0-9#TtDdHhMmSs]+";
    private readonly TimeValueValidator _valueValidator = new TimeValueValidator();
    private readonly TimeValueConverter _valueConverter = new TimeValueConverter();
    private readonly Dictionary<string, ArrayVariableViewModel<uint>> _viewModels = new();

    internal override Regex ElementRegex
    {
        // A new Regex is built on each read; the key set has no square brackets, so a key like
        // t[1] does not match.
        get { return new Regex("<TimeArrayVariable>([\\.\\/\\w\\d]+)</TimeArrayVariable>", RegexOptions.IgnoreCase); }
    }

    public override VisualLineElement? ConstructElement(int offset)
    {
        Match match = FindMatch(offset);

        // Returns null when nothing matches, when the match is not at Index 0, or when the key is
        // not registered.
        if (!match.Success || match.Index != 0 || !_viewModels.TryGetValue(match.Groups[1].Value, out var viewModel))
        {
            return null;
        }

        VariableLineElement control = CreateInlineElement(viewModel);
        var editorViewModel = CreateEditorViewModel(viewModel);

        control.PreviewMouseDown += (_, _) =>
                                    {
                                        var editor = new ArrayVariableValueEditor(InputPattern)
                                                     {
                                                         DataContext = editorViewModel,
                                                     };

                                        // Fresh snapshots are taken on each click; rows read them
                                        // by RowIndex, their position in Values when the rows were
                                        // built.
                                        var elementValues = viewModel.Values.ToArray();
                                        var fixation = viewModel.Fixation.ToArray();

                                        // The cast holds because CreateEditorViewModel gives every
                                        // row a TimeVariableEditorViewModel.
                                        foreach (var row in editorViewModel.Rows)
                                        {
                                            (row.ValueEditorViewModel as TimeVariableEditorViewModel)!.Value = elementValues[row.RowIndex];
                                            row.IsFixed = fixation[row.RowIndex];
                                        }

                                        // Places the dialog once its content has rendered, using
                                        // the dialog's own Width and Height.
                                        void Editor_ContentRendered(object? sender, EventArgs e)
                                        {
                                            var dialog = sender as ArrayVariableValueEditor ?? throw new InvalidOperationException();
                                            SetValueEditorPosition(dialog, control, dialog.Width, dialog.Height);
                                        }

                                        editor.ContentRendered += Editor_ContentRendered;
                                        bool? result = editor.ShowDialog();
                                        // ShowDialog returns only when the dialog closes, so the
                                        // handler is removed after that.
                                        editor.ContentRendered -= Editor_ContentRendered;

                                        // False or null means cancelled, and no row is written.
                                        if (result != true)
                                        {
                                            return;
                                        }

                                        // Each row is written back by its ElementIndex, fixed flag
                                        // first, whether or not it changed.
                                        foreach (var row in editorViewModel.Rows)
                                        {
                                            var valueEditorViewModel = (row.ValueEditorViewModel as TimeVariableEditorViewModel)!;

                                            viewModel.UpdateElementFixation(row.IsFixed, row.ElementIndex);
                                            viewModel.UpdateElementValueByIndex(valueEditorViewModel.Value, row.ElementIndex);
                                        }
                                    };

        return new InlineObjectElement(match.Length, control);
    }

    private ArrayVariableEditorViewModel CreateEditorViewModel(ArrayVariableViewModel<uint> variableViewModel)
    {
        // Only the index of each value is used, so there is one row per element; every row gets
        // its own time editor view model that shares this generator's validator and converter.
        var rows = new ObservableCollection<ArrayVariableRowViewModel>(variableViewModel.Values.Select((_, i) =>
                                                                                                           new ArrayVariableRowViewModel(variableViewModel.ArrayStartIndex, i, variableViewModel.VariableName, variableViewModel.DisplayedVariableType,
                                                                                                                                         new TimeVariableEditorViewModel(_valueValidator, _valueConverter, variableViewModel.VariableName))));

        return new ArrayVariableEditorViewModel(rows);
    }

    public override void AddVariableViewModels(IEnumerable<BaseVariableViewModel> viewModels)
    {
        // Requires both the uint array type and StType.Time.
        var timeViewModels = viewModels.OfType<ArrayVariableViewModel<uint>>().Where(item => item.VariableType == StType.Time);

        foreach (var viewModel in timeViewModels)
        {
            _viewModels[viewModel.VariableUniqueAttribute] = viewModel;
        }
    }

    public override void ClearVariableViewModels()
    {
        _viewModels.Clear();
    }
}
