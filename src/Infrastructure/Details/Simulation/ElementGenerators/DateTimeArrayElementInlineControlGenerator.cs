/*
 * Turns <DateTimeArrayElement> tags into inline controls for one element of a date-time array.
 * Registered view models are watched for property changes, which are passed to the base class's
 * width update, and each built control is passed to AddControl. A click opens a modal text editor
 * for the element at the view model's current index, checked and converted by this generator's
 * shared DateTimeValidator and DateTimeValueConverter. On confirmation it writes fixation and
 * value back to that index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using CommunityToolkit.Mvvm.ComponentModel;

using ICSharpCode.AvalonEdit.Rendering;

using Jalmenex.STEditor.Infrastructure.Adapters.Converters;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
using Jalmenex.STEditor.Infrastructure.Adapters.Validation;

using StParser.Types;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation.ElementGenerators;

internal sealed class DateTimeArrayElementInlineControlGenerator: BaseLineElementGenerator
{
    /// <summary>
    /// Square brackets are allowed in the key, so for an element such as Main/Times[2] the whole
    /// text, brackets included, is the lookup key.
    /// </summary>
    internal override Regex ElementRegex => new Regex("<DateTimeArrayElement>([\\.\\/\\w\\d\\[\\]]+)</DateTimeArrayElement", RegexOptions.IgnoreCase);

    /// <summary>
    /// Matches any run of characters other than digits, '#', 'T' and 'D' in either case, '-' and
    /// ':'; the editor receives it as its input pattern.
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
        var editorViewModel = new DateTimeVariableEditorViewModel(_valueValidator, _valueConverter, viewModel.VariableName);
        control.PreviewMouseDown += (_, _) =>
        {
            // Clicks on an element whose index lies outside the array do nothing.
            if (!viewModel.IsElementIndexInRange)
            {
                return;
            }

            // Captured once so the dialog title and the write-back use the same index.
            var initialIndex = viewModel.ElementIndex;

            editorViewModel.Value = viewModel.ElementValue;
            editorViewModel.IsFixed = viewModel.IsFixed;
            editorViewModel.VariableName = $"{viewModel.VariableName}[{initialIndex}]";
            var editor = new NumericVariableValueEditor(InputPattern) { DataContext = editorViewModel };

            SetValueEditorPosition(editor, control, editorViewModel.Width, editorViewModel.Height);

            if (editor.ShowDialog() != true)
            {
                return;
            }

            viewModel.UpdateElementFixationByIndex(editorViewModel.IsFixed, initialIndex);
            viewModel.UpdateElementValueByIndex(editorViewModel.Value, initialIndex);
        };

        AddControl(control, viewModel);

        return new InlineObjectElement(match.Length, control);
    }

    public override void AddVariableViewModels(IEnumerable<BaseVariableViewModel> viewModels)
    {
        foreach (var vm in viewModels.OfType<ArrayElementViewModel<uint>>()
            .Where(item => item.VariableType == StType.DateTimeSince2000))
        {
            _viewModels[vm.VariableUniqueAttribute] = vm;
            vm.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        UpdateControlsWidth(sender, e);
    }

    public override void ClearVariableViewModels()
    {
        foreach (var vm in _viewModels.Values)
        {
            vm.PropertyChanged -= OnViewModelPropertyChanged;
        }

        // Handlers are detached first so the old view models stop calling into this generator;
        // then the recorded controls and the lookup are emptied.
        Controls.Clear();
        _viewModels.Clear();
    }

    private readonly DateTimeValidator _valueValidator = new();
    private readonly DateTimeValueConverter _valueConverter = new();
    private readonly Dictionary<string, ArrayElementViewModel<uint>> _viewModels = new();
}
