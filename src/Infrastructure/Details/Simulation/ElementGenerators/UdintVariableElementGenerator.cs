/*
 * Turns `<UdintVariable>key</UdintVariable>` markup into clickable inline controls for
 * unsigned-integer simulation variables. View models are registered by unique attribute, and their
 * change notifications resize the matching controls. A click copies the current value and fixed
 * flag into a reused editor view model and opens a digits-only modal editor. On OK, both are
 * written back. Clearing unsubscribes, drops the controls and forgets all keys.
 */
using ICSharpCode.AvalonEdit.Rendering;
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

internal sealed class UdintVariableElementGenerator : BaseLineElementGenerator
{
    private readonly UdintValueValidator _valueValidator = new();
    private readonly Dictionary<string, VariableViewModel<uint>> _viewModels = new();

    private const string InputPattern = "[^0-9]+";

    internal override Regex ElementRegex => new("<UdintVariable>([\\.\\/\\w\\d]+)</UdintVariable>", RegexOptions.IgnoreCase);

    public override VisualLineElement ConstructElement(int offset)
    {
        Match match = FindMatch(offset);

        // Null for a failed match, a match not at index 0, or an unregistered key, so the markup
        // stays as text.
        if (!match.Success || match.Index != 0 || !_viewModels.TryGetValue(match.Groups[1].Value, out var viewModel))
        {
            return null;
        }

        VariableLineElement variableElement = CreateInlineElement(viewModel);
        // One editor view model per element, reused on each click.
        UdintVariableEditorViewModel editorViewModel = new(_valueValidator, viewModel.VariableName);

        variableElement.PreviewMouseDown += (_, _) =>
        {
            // Refreshed on every click so the dialog starts from the variable's live state.
            editorViewModel.Value = viewModel.Value;
            editorViewModel.IsFixed = viewModel.IsFixed;
            var valueEditor = new NumericVariableValueEditor(InputPattern) { DataContext = editorViewModel };
            SetValueEditorPosition(valueEditor, variableElement, editorViewModel.Width, editorViewModel.Height);

            // Only a true dialog result writes back, fixed flag first, then UserValue.
            if (valueEditor.ShowDialog() == true)
            {
                viewModel.IsFixed = editorViewModel.IsFixed;
                viewModel.UserValue = editorViewModel.Value;
            }
        };

        AddControl(variableElement, viewModel);

        // The control replaces all match.Length characters of the tag.
        return new InlineObjectElement(match.Length, variableElement);
    }

    public override void AddVariableViewModels(IEnumerable<BaseVariableViewModel> viewModels)
    {
        // Only uint view models typed StType.Int are registered and watched.
        foreach (VariableViewModel<uint> viewModel in viewModels.OfType<VariableViewModel<uint>>().Where(item => item.VariableType == StType.Int))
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
