/*
 * Turns <DateTimeVariable> tags into inline controls for single date-time simulation variables.
 * Registered view models are watched for property changes, which are forwarded to the base class's
 * width update, and each built control is passed to AddControl. A click copies the current value
 * and fixed flag into a reused editor view model and shows a modal text editor filtered by
 * InputPattern. On confirmation it writes the flag and then UserValue back.
 * ClearVariableViewModels removes the subscriptions and empties both the recorded controls and the
 * lookup.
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

internal sealed class DateTimeVariableElementGenerator: BaseLineElementGenerator
{
    internal override Regex ElementRegex => new Regex("<DateTimeVariable>([\\.\\/\\w\\d]+)</DateTimeVariable>", RegexOptions.IgnoreCase);

    /// <summary>
    /// Runs of characters other than digits, '#', 'T', 'D' in either case, '-' and ':' are matched;
    /// the editor receives this as its input pattern.
    /// </summary>
    private const string InputPattern = "[^0-9#TtDd\\-:]+";

    public override VisualLineElement? ConstructElement(int offset)
    {
        var match = FindMatch(offset);
        // Unless a registered key's tag starts at the offset, no element replaces the text.
        if (!match.Success || match.Index != 0 || !_viewModels.TryGetValue(match.Groups[1].Value, out var viewModel))
        {
            return null;
        }

        var control = CreateInlineElement(viewModel);
        // Created once per control; the click handler refreshes it from the variable before each
        // showing.
        var editorViewModel = new DateTimeVariableEditorViewModel(_valueValidator, _valueConverter, viewModel.VariableName);

        control.PreviewMouseDown += (_, _) =>
        {
            editorViewModel.Value = viewModel.Value;
            editorViewModel.IsFixed = viewModel.IsFixed;
            var editor = new NumericVariableValueEditor(InputPattern) { DataContext = editorViewModel };

            // Positioned from the editor view model's Width and Height before the window is shown.
            SetValueEditorPosition(editor, control, editorViewModel.Width, editorViewModel.Height);

            if (editor.ShowDialog() != true)
            {
                return;
            }

            viewModel.IsFixed = editorViewModel.IsFixed;
            viewModel.UserValue = editorViewModel.Value;
        };

        AddControl(control, viewModel);

        return new InlineObjectElement(match.Length, control);
    }

    public override void AddVariableViewModels(IEnumerable<BaseVariableViewModel> viewModels)
    {
        foreach (var vm in viewModels.OfType<VariableViewModel<uint>>().Where(item => item.VariableType == StType.DateTimeSince2000))
        {
            _viewModels[vm.VariableUniqueAttribute] = vm;
            // Property changes from this view model reach UpdateControlsWidth through
            // OnViewModelPropertyChanged until ClearVariableViewModels detaches the handler.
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

        Controls.Clear();
        _viewModels.Clear();
    }

    private readonly DateTimeValidator _valueValidator = new();
    private readonly DateTimeValueConverter _valueConverter = new();
    private readonly Dictionary<string, VariableViewModel<uint>> _viewModels = new();
}
