/*
 * Turns <DateTimeArrayVariable> tags into inline controls for whole date-time arrays, found by the
 * tag's key. For each tag, ConstructElement builds one control and one array editor view model
 * with a row, and a row editor, for each element. A click refreshes every row from a snapshot of
 * the array and shows the modal array editor. On confirmation it writes each row's fixation and
 * value back by element index. All row editors share this generator's DateTimeValidator and
 * DateTimeValueConverter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

using ICSharpCode.AvalonEdit.Rendering;

using Jalmenex.STEditor.Infrastructure.Adapters.Converters;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
using Jalmenex.STEditor.Infrastructure.Adapters.Validation;

using StParser.Types;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation.ElementGenerators;

internal sealed class DateTimeArrayVariableElementGenerator: BaseLineElementGenerator
{
    internal override Regex ElementRegex => new Regex("<DateTimeArrayVariable>([\\.\\/\\w\\d]+)</DateTimeArrayVariable>", RegexOptions.IgnoreCase);

    /// <summary>
    /// Same character filter as the single date-time editors: runs of anything but digits, '#',
    /// 'T', 'D', '-' and ':' are matched.
    /// </summary>
    private const string InputPattern = "[^0-9#TtDd\\-:]+";

    public override VisualLineElement? ConstructElement(int offset)
    {
        var match = FindMatch(offset);
        if (!match.Success || match.Index != 0 || !_viewModels.TryGetValue(match.Groups[1].Value, out var viewModel))
        {
            return null;
        }

        var control = CreateInlineElement(viewModel);
        // Rows are built once here, so their count is the array's length when the element is
        // constructed.
        var editorViewModel = CreateEditorViewModel(viewModel);

        control.PreviewMouseDown += (_, _) =>
        {
            var editor = new ArrayVariableValueEditor(InputPattern) { DataContext = editorViewModel };

            var values = viewModel.Values.ToArray();
            var fixation = viewModel.Fixation.ToArray();

            // Each row's value lives in its own DateTimeVariableEditorViewModel, hence the cast.
            foreach (var element in editorViewModel.Rows)
            {
                ((DateTimeVariableEditorViewModel)element.ValueEditorViewModel).Value = values[element.RowIndex];
                element.IsFixed = fixation[element.RowIndex];
            }

            // Placed after rendering so the window's own size is used; detached when the modal
            // call returns.
            EventHandler onContentRendered = (sender, _) =>
            {
                var editorWindow = sender as ArrayVariableValueEditor ?? throw new InvalidOperationException();
                SetValueEditorPosition(editorWindow, control, editorWindow.Width, editorWindow.Height);
            };

            editor.ContentRendered += onContentRendered;

            var result = editor.ShowDialog();

            editor.ContentRendered -= onContentRendered;

            // A null or false result means the dialog was cancelled and leaves the array
            // unchanged.
            if (result != true)
            {
                return;
            }

            foreach (var element in editorViewModel.Rows)
            {
                var rowEditorViewModel = (DateTimeVariableEditorViewModel)element.ValueEditorViewModel;
                viewModel.UpdateElementFixation(element.IsFixed, element.ElementIndex);
                viewModel.UpdateElementValueByIndex(rowEditorViewModel.Value, element.ElementIndex);
            }
        };

        return new InlineObjectElement(match.Length, control);
    }

    /// <summary>
    /// Row i gets the array start index and i, plus a fresh date-time editor built on the shared
    /// validator and converter.
    /// </summary>
    private ArrayVariableEditorViewModel CreateEditorViewModel(ArrayVariableViewModel<uint> variableViewModel)
    {
        return new ArrayVariableEditorViewModel(
            new ObservableCollection<ArrayVariableRowViewModel>(
                variableViewModel.Values.Select(
                    (_, i) => new ArrayVariableRowViewModel(
                        variableViewModel.ArrayStartIndex,
                        i,
                        variableViewModel.VariableName,
                        variableViewModel.DisplayedVariableType,
                        new DateTimeVariableEditorViewModel(_valueValidator, _valueConverter, variableViewModel.VariableName)))));
    }

    public override void AddVariableViewModels(IEnumerable<BaseVariableViewModel> viewModels)
    {
        foreach (var vm in viewModels.OfType<ArrayVariableViewModel<uint>>()
            .Where(item => item.VariableType == StType.DateTimeSince2000))
        {
            // A later view model with an existing key replaces the earlier one.
            _viewModels[vm.VariableUniqueAttribute] = vm;
        }
    }

    public override void ClearVariableViewModels()
    {
        _viewModels.Clear();
    }

    private readonly DateTimeValidator _valueValidator = new();
    private readonly DateTimeValueConverter _valueConverter = new();
    private readonly Dictionary<string, ArrayVariableViewModel<uint>> _viewModels = new();
}
