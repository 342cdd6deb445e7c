/*
 * Turns <RealArrayVariable>key</RealArrayVariable> markers into inline controls for registered
 * float array view models. A click opens a dialog with one editable row per element.
 * CreateEditorViewModel builds the rows once when the element is constructed. Each click refreshes
 * the rows from snapshots of Values and Fixation, and only an accepted dialog writes every row
 * back. This generator never calls AddControl and never subscribes to PropertyChanged, so clearing
 * only empties the lookup.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows;
using ICSharpCode.AvalonEdit.Rendering;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
using Jalmenex.STEditor.Infrastructure.Adapters.Validation;
using StParser.Types;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation.ElementGenerators;

internal sealed class RealArrayVariableElementGenerator : BaseLineElementGenerator
{
    /// <summary>
    /// Matches runs of characters other than digits, comma, dot, minus, plus and E or e, and is
    /// given to the dialog as its input pattern.
    /// </summary>
    private const string InputPattern = "[^0-9,\\.\\-Ee\\+]+";
    private readonly RealValueValidator _valueValidator = new RealValueValidator();
    private readonly Dictionary<string, ArrayVariableViewModel<float>> _viewModels = new();

    internal override Regex ElementRegex
    {
        // A new Regex is built on each read; the key set has no square brackets, so a key like
        // a[2] does not match.
        get { return new Regex("<RealArrayVariable>([\\.\\/\\w\\d]+)</RealArrayVariable>", RegexOptions.IgnoreCase); }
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

                                        // Snapshots are taken on each click; rows index into them
                                        // by RowIndex, the position in Values used when the rows
                                        // were built.
                                        var elementValues = viewModel.Values.ToArray();
                                        var fixation = viewModel.Fixation.ToArray();

                                        // The cast holds because CreateEditorViewModel gives every
                                        // row a RealVariableEditorViewModel.
                                        foreach (var row in editorViewModel.Rows)
                                        {
                                            (row.ValueEditorViewModel as RealVariableEditorViewModel)!.Value = elementValues[row.RowIndex];
                                            row.IsFixed = fixation[row.RowIndex];
                                        }

                                        // Positions the dialog after its content renders, using
                                        // the dialog's own Width and Height rather than sizes from
                                        // a view model.
                                        void Editor_ContentRendered(object? sender, EventArgs e)
                                        {
                                            var dialog = sender as ArrayVariableValueEditor ?? throw new InvalidOperationException();
                                            SetValueEditorPosition(dialog, control, dialog.Width, dialog.Height);
                                        }

                                        editor.ContentRendered += Editor_ContentRendered;
                                        bool? result = editor.ShowDialog();
                                        // ShowDialog blocks until the dialog closes, so the
                                        // handler is removed only after that.
                                        editor.ContentRendered -= Editor_ContentRendered;

                                        if (result != true)
                                        {
                                            return;
                                        }

                                        // Every row is written back by its ElementIndex, whether
                                        // or not it changed.
                                        foreach (var row in editorViewModel.Rows)
                                        {
                                            var valueEditorViewModel = (row.ValueEditorViewModel as RealVariableEditorViewModel)!;

                                            viewModel.UpdateElementFixation(row.IsFixed, row.ElementIndex);
                                            viewModel.UpdateElementValueByIndex(valueEditorViewModel.Value, row.ElementIndex);
                                        }
                                    };

        return new InlineObjectElement(match.Length, control);
    }

    private ArrayVariableEditorViewModel CreateEditorViewModel(ArrayVariableViewModel<float> variableViewModel)
    {
        // Select uses only the index, giving one row per current element of Values; each row gets
        // its own editor view model, and the array start index and position i are passed to the
        // row.
        var rows = new ObservableCollection<ArrayVariableRowViewModel>(variableViewModel.Values.Select((_, i) =>
                                                                                                           new ArrayVariableRowViewModel(variableViewModel.ArrayStartIndex, i, variableViewModel.VariableName, variableViewModel.DisplayedVariableType,
                                                                                                                                         new RealVariableEditorViewModel(_valueValidator, variableViewModel.VariableName))));

        return new ArrayVariableEditorViewModel(rows);
    }

    public override void AddVariableViewModels(IEnumerable<BaseVariableViewModel> viewModels)
    {
        foreach (var viewModel in viewModels.OfType<ArrayVariableViewModel<float>>().Where(item => item.VariableType == StType.Real))
        {
            // A later view model with the same key replaces the earlier one.
            _viewModels[viewModel.VariableUniqueAttribute] = viewModel;
        }
    }

    public override void ClearVariableViewModels()
    {
        _viewModels.Clear();
    }
}
