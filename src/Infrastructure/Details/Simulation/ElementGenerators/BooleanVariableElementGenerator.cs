/*
 * Turns <BooleanVariable> tags into inline controls for single boolean simulation variables. View
 * models are registered by unique attribute, and ConstructElement replaces a matching tag with a
 * control. A click opens a modal editor preloaded with the current value and fixed flag, and both
 * are copied back only when the dialog is confirmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using ICSharpCode.AvalonEdit.Rendering;

using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;

using StParser.Types;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation.ElementGenerators;

internal sealed class BooleanVariableElementGenerator: BaseLineElementGenerator
{
    internal override Regex ElementRegex => new Regex("<BooleanVariable>([\\.\\/\\w\\d]+)</BooleanVariable>", RegexOptions.IgnoreCase);

    public override VisualLineElement? ConstructElement(int offset)
    {
        var match = FindMatch(offset);
        // No element is made unless the tag starts at the offset and its key is registered.
        if (!match.Success || match.Index != 0 || !_viewModels.TryGetValue(match.Groups[1].Value, out var viewModel))
        {
            return null;
        }

        var control = CreateInlineElement(viewModel);
        // Created once per control and refreshed from the variable at the start of every click.
        var editorViewModel = new BooleanVariableEditorViewModel(viewModel.VariableName);

        control.PreviewMouseDown += (_, _) =>
        {
            editorViewModel.Value = viewModel.Value;
            editorViewModel.IsFixed = viewModel.IsFixed;
            var editor = new BooleanVariableValueEditor { DataContext = editorViewModel };

            // Position uses the editor view model's Width and Height, set before the window is
            // shown.
            SetValueEditorPosition(editor, control, editorViewModel.Width, editorViewModel.Height);

            if (editor.ShowDialog() != true)
            {
                return;
            }

            viewModel.IsFixed = editorViewModel.IsFixed;
            viewModel.UserValue = editorViewModel.Value;
        };

        return new InlineObjectElement(match.Length, control);
    }

    public override void AddVariableViewModels(IEnumerable<BaseVariableViewModel> viewModels)
    {
        // A later view model with the same key replaces the earlier one.
        foreach (var vm in viewModels.OfType<VariableViewModel<bool>>()
            .Where(item => item.VariableType == StType.Bool))
        {
            _viewModels[vm.VariableUniqueAttribute] = vm;
        }
    }

    public override void ClearVariableViewModels()
    {
        _viewModels.Clear();
    }

    private readonly Dictionary<string, VariableViewModel<bool>> _viewModels = new();
}
