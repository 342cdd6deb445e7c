/*
 * Turns `<UdintArrayElement>key</UdintArrayElement>` markup into clickable inline controls, each
 * bound to one element of an unsigned-integer array view model. View models are registered by
 * unique attribute, and their change notifications resize the controls. Clicking opens a
 * digits-only editor for the element at the current ElementIndex. On OK, the fixed flag and then
 * the value are written back to that index. Clearing unsubscribes, drops the controls and forgets
 * all keys.
 */
using ICSharpCode.AvalonEdit.Rendering;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
using Jalmenex.STEditor.Infrastructure.Adapters.Validation;
using StParser.Types;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation.ElementGenerators;

internal class UdintArrayElementInlineControlGenerator : BaseLineElementGenerator
{
    private readonly UdintValueValidator _valueValidator = new();
    private readonly Dictionary<string, ArrayElementViewModel<uint>> _viewModels = new();

    /// <summary>
    /// Any run of non-digits matches, so only decimal digits count as valid input.
    /// </summary>
    private const string InputPattern = "[^0-9]+";

    /// <summary>
    /// Unlike the plain variable tag, the key may contain square brackets, so keys such as `a[3]`
    /// match.
    /// </summary>
    internal override Regex ElementRegex => new("<UdintArrayElement>([\\.\\/\\w\\d\\[\\]]+)</UdintArrayElement>", RegexOptions.IgnoreCase);

    public override VisualLineElement ConstructElement(int offset)
    {
        Match match = FindMatch(offset);

        // Null for a failed match, a match not at index 0, or an unknown key, leaving the text as
        // it is.
        if (!match.Success || match.Index != 0 || !_viewModels.TryGetValue(match.Groups[1].Value, out var viewModel))
        {
            return null;
        }

        VariableLineElement variableElement = CreateInlineElement(viewModel);
        UdintVariableEditorViewModel editorViewModel = new(_valueValidator, viewModel.VariableName);

        variableElement.PreviewMouseDown += (_, _) =>
        {
            // While the element index is out of range, clicks are ignored and no dialog opens.
            if (viewModel.IsElementIndexInRange == false)
            {
                return;
            }

            // Captured before the dialog, so the edit is written to the index that was shown even
            // if ElementIndex changes while it is open. For index 2 of `buf` the dialog title
            // reads `buf[2]`.
            int elementIndex = viewModel.ElementIndex;

            editorViewModel.Value = viewModel.ElementValue;
            editorViewModel.IsFixed = viewModel.IsFixed;
            editorViewModel.VariableName = $"{viewModel.VariableName}[{elementIndex}]";
            var valueEditor = new NumericVariableValueEditor(InputPattern) { DataContext = editorViewModel };
            SetValueEditorPosition(valueEditor, variableElement, editorViewModel.Width, editorViewModel.Height);

            if (valueEditor.ShowDialog() == true)
            {
                // Fixation is updated before the value, both at the captured index.
                viewModel.UpdateElementFixationByIndex(editorViewModel.IsFixed, elementIndex);
                viewModel.UpdateElementValueByIndex(editorViewModel.Value, elementIndex);
            }
        };

        AddControl(variableElement, viewModel);

        return new InlineObjectElement(match.Length, variableElement);
    }

    public override void AddVariableViewModels(IEnumerable<BaseVariableViewModel> viewModels)
    {
        // Filters on StType.Int, not on a separate unsigned type.
        foreach (ArrayElementViewModel<uint> viewModel in viewModels.OfType<ArrayElementViewModel<uint>>().Where(item => item.VariableType == StType.Int))
        {
            _viewModels[viewModel.VariableUniqueAttribute] = viewModel;
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        UpdateControlsWidth(sender, e);
    }

    public override void ClearVariableViewModels()
    {
        foreach (var viewModel in _viewModels.Values)
        {
            viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        Controls.Clear();
        _viewModels.Clear();
    }
}
