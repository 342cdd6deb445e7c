/*
 * Replaces `<TimeVariable>key</TimeVariable>` markup in the editor text with clickable inline
 * controls for time-typed simulation variables. AddVariableViewModels registers view models by
 * unique attribute and subscribes to their changes so control widths follow value changes.
 * ClearVariableViewModels undoes both and drops the controls. AvalonEdit calls ConstructElement
 * while building lines. Clicking a control opens a modal editor; the value and fixed flag go back
 * to the view model only when the dialog returns true.
 */
using ICSharpCode.AvalonEdit.Rendering;
using Jalmenex.STEditor.Infrastructure.Adapters.Converters;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
using Jalmenex.STEditor.Infrastructure.Adapters.Validation;
using StParser.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation.ElementGenerators;

internal sealed class TimeVariableElementGenerator : BaseLineElementGenerator
{
    /// <summary>
    /// Validator and converter are shared by every editor view model this generator creates.
    /// </summary>
    private readonly TimeValueValidator _valueValidator = new();
    private readonly TimeValueConverter _valueConverter = new();
    /// <summary>
    /// Keyed by VariableUniqueAttribute; registering a second view model with the same key replaces
    /// the first.
    /// </summary>
    private readonly Dictionary<string, VariableViewModel<uint>> _viewModels = new();

    /// <summary>
    /// Matches runs of characters outside digits, '#' and the letters T, D, H, M, S in either case;
    /// handed to the value editor.
    /// </summary>
    private const string InputPattern = "[^0-9#TtDdHhMmSs]+";

    /// <summary>
    /// Group 1 captures the lookup key: word characters, dots and slashes.
    /// </summary>
    internal override Regex ElementRegex => new("<TimeVariable>([\\.\\/\\w\\d]+)</TimeVariable>", RegexOptions.IgnoreCase);

    public override VisualLineElement ConstructElement(int offset)
    {
        Match match = FindMatch(offset);

        // A failed match, a match not at index 0, or an unregistered key yields null, so no inline
        // element is built here and the markup text stays.
        if (!match.Success || match.Index != 0 || !_viewModels.TryGetValue(match.Groups[1].Value, out var viewModel))
        {
            return null;
        }

        VariableLineElement variableElement = CreateInlineElement(viewModel);
        // Built once per element and reused on every click.
        TimeVariableEditorViewModel editorViewModel = new(_valueValidator, _valueConverter, viewModel.VariableName);

        variableElement.PreviewMouseDown += (_, _) =>
        {
            // Refreshed on each click so the dialog shows the variable's current value and fixed
            // state, not those from element creation.
            editorViewModel.Value = viewModel.Value;
            editorViewModel.IsFixed = viewModel.IsFixed;
            var valueEditor = new NumericVariableValueEditor(InputPattern) { DataContext = editorViewModel };
            SetValueEditorPosition(valueEditor, variableElement, editorViewModel.Width, editorViewModel.Height);

            // IsFixed is written before UserValue; cancelling leaves the view model untouched.
            if (valueEditor.ShowDialog() == true)
            {
                viewModel.IsFixed = editorViewModel.IsFixed;
                viewModel.UserValue = editorViewModel.Value;
            }
        };

        AddControl(variableElement, viewModel);

        // The element spans match.Length characters, so the whole tag, markup included, is
        // replaced by the control.
        return new InlineObjectElement(match.Length, variableElement);
    }

    public override void AddVariableViewModels(IEnumerable<BaseVariableViewModel> viewModels)
    {
        // Only uint view models whose type is StType.Time are taken.
        foreach (VariableViewModel<uint> viewModel in viewModels.OfType<VariableViewModel<uint>>().Where(item => item.VariableType == StType.Time))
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
