/*
 * Turns `<UdintArrayVariable>key</UdintArrayVariable>` markup into an inline control for a whole
 * unsigned-integer array. Clicking opens a table editor with one row per element. Each row is
 * filled from a snapshot of the array's values and fixation flags. On OK, every row's fixed flag
 * and value are written back by element index. Unlike the other generators, it neither adds its
 * controls to Controls nor listens for property changes, so clearing only forgets the keys.
 */
using ICSharpCode.AvalonEdit.Rendering;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
using Jalmenex.STEditor.Infrastructure.Adapters.Validation;
using StParser.Types;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation.ElementGenerators;

internal sealed class UdintArrayVariableElementGenerator : BaseLineElementGenerator
{
    private readonly UdintValueValidator _valueValidator = new();
    private readonly Dictionary<string, ArrayVariableViewModel<uint>> _viewModels = new();

    private const string InputPattern = "[^0-9]+";

    internal override Regex ElementRegex => new("<UdintArrayVariable>([\\.\\/\\w\\d]+)</UdintArrayVariable>", RegexOptions.IgnoreCase);

    public override VisualLineElement ConstructElement(int offset)
    {
        Match match = FindMatch(offset);

        // Null for a failed match, a match not at index 0, or an unknown key.
        if (!match.Success || match.Index != 0 || !_viewModels.TryGetValue(match.Groups[1].Value, out var variableViewModel))
        {
            return null;
        }

        VariableLineElement variableElement = CreateInlineElement(variableViewModel);
        // Rows are built once per element from the element count at this moment, and reused on
        // every click.
        ArrayVariableEditorViewModel arrayVariableEditorViewModel = CreateEditorViewModel(variableViewModel);

        variableElement.PreviewMouseDown += (_, _) =>
        {
            var valueEditor = new ArrayVariableValueEditor(InputPattern) { DataContext = arrayVariableEditorViewModel };

            // Snapshots taken at click time, indexed by each row's RowIndex, so the table starts
            // from the current state.
            var values = variableViewModel.Values.ToArray();
            var fixation = variableViewModel.Fixation.ToArray();

            foreach (var row in arrayVariableEditorViewModel.Rows)
            {
                // Rows built in CreateEditorViewModel always hold a UdintVariableEditorViewModel,
                // which is why the cast result is dereferenced with `!`.
                var rowEditorViewModel = row.ValueEditorViewModel as UdintVariableEditorViewModel;

                rowEditorViewModel!.Value = values[row.RowIndex];
                row.IsFixed = fixation[row.RowIndex];
            }

            // The window is positioned after it has rendered, using its own Width and Height
            // rather than editor view model sizes.
            void onValueEditorContentRendered(object sender, System.EventArgs e)
            {
                var valueEditorWindow = (sender as ArrayVariableValueEditor) ?? throw new System.InvalidOperationException();
                SetValueEditorPosition(valueEditorWindow, variableElement, valueEditorWindow.Width, valueEditorWindow.Height);
            }

            valueEditor.ContentRendered += onValueEditorContentRendered;
            var dialogIsSucceded = valueEditor.ShowDialog();
            // Unsubscribed once the modal dialog returns.
            valueEditor.ContentRendered -= onValueEditorContentRendered;

            if (dialogIsSucceded == true)
            {
                foreach (var row in arrayVariableEditorViewModel.Rows)
                {
                    var rowEditorViewModel = row.ValueEditorViewModel as UdintVariableEditorViewModel;

                    // Write-back uses ElementIndex, while the snapshot was read by RowIndex; the
                    // two row properties differ.
                    variableViewModel.UpdateElementFixation(row.IsFixed, row.ElementIndex);
                    variableViewModel.UpdateElementValueByIndex(rowEditorViewModel!.Value, row.ElementIndex);
                }
            }
        };

        return new InlineObjectElement(match.Length, variableElement);
    }

    private ArrayVariableEditorViewModel CreateEditorViewModel(ArrayVariableViewModel<uint> variableViewModel)
    {
        // Row i receives the array start index, i, the name, the displayed type and its own editor
        // view model. The ObservableCollection constructor enumerates this lazy query once, so
        // each row is created once.
        IEnumerable<ArrayVariableRowViewModel> rows = variableViewModel.Values.Select((_, i) =>
            new ArrayVariableRowViewModel(
                variableViewModel.ArrayStartIndex,
                i,
                variableViewModel.VariableName,
                variableViewModel.DisplayedVariableType,
                new UdintVariableEditorViewModel(_valueValidator, variableViewModel.VariableName)
            ));
        return new ArrayVariableEditorViewModel(new System.Collections.ObjectModel.ObservableCollection<ArrayVariableRowViewModel>(rows));
    }

    public override void AddVariableViewModels(IEnumerable<BaseVariableViewModel> viewModels)
    {
        // Only uint array view models typed StType.Int are kept; no change handler is attached.
        foreach (ArrayVariableViewModel<uint> viewModel in viewModels.OfType<ArrayVariableViewModel<uint>>().Where(item => item.VariableType == StType.Int))
        {
            _viewModels[viewModel.VariableUniqueAttribute] = viewModel;
        }
    }

    public override void ClearVariableViewModels()
    {
        _viewModels.Clear();
    }
}
