/*
 * Turns <BooleanArrayVariable> tags in the editor text into inline controls for boolean arrays of
 * the simulation. AddVariableViewModels fills a lookup keyed by each view model's unique
 * attribute. ConstructElement replaces a matching tag with a control, and a click on it opens a
 * modal editor whose rows are refreshed from the array and, on confirmation, written back element
 * by element. After ClearVariableViewModels no tag finds a view model, so none is replaced until
 * view models are added again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using ICSharpCode.AvalonEdit.Rendering;

using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;

using StParser.Types;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation.ElementGenerators;

internal sealed class BooleanArrayVariableElementGenerator: BaseLineElementGenerator
{
    /// <summary>
    /// The captured group is the lookup key, made of dots, slashes and word characters; for
    /// &lt;BooleanArrayVariable&gt;Main/Flags&lt;/BooleanArrayVariable&gt; it is Main/Flags. Case
    /// is ignored in the tags.
    /// </summary>
    internal override Regex ElementRegex => new Regex("<BooleanArrayVariable>([\\.\\/\\w\\d]+)</BooleanArrayVariable>", RegexOptions.IgnoreCase);

    public override VisualLineElement? ConstructElement(int offset)
    {
        var match = FindMatch(offset);
        // Returning null tells AvalonEdit to build no element here: when nothing matches, when the
        // match does not begin at the offset, or when the key has no registered view model.
        if (!match.Success || match.Index != 0 || !_viewModels.TryGetValue(match.Groups[1].Value, out var viewModel))
        {
            return null;
        }

        var control = CreateInlineElement(viewModel);
        // Built once per element and reused on every click; its rows are refilled from the array
        // before each showing.
        var editorViewModel = CreateEditorViewModel(viewModel);

        control.PreviewMouseDown += (_, _) =>
        {
            var editor = new BooleanArrayVariableValueEditor { DataContext = editorViewModel };

            // Snapshots are taken so each row reads the array's current value and fixed flag at
            // its row position.
            var values = viewModel.Values.ToArray();
            var fixation = viewModel.Fixation.ToArray();

            foreach (var element in editorViewModel.Rows)
            {
                element.Value = values[element.RowIndex];
                element.IsFixed = fixation[element.RowIndex];
            }

            // Positioning waits for ContentRendered so the window's own Width and Height are used;
            // the handler is removed once the modal call returns.
            EventHandler onContentRendered = (sender, _) =>
            {
                var editorWindow = sender as BooleanArrayVariableValueEditor ?? throw new InvalidOperationException();
                SetValueEditorPosition(editorWindow, control, editorWindow.Width, editorWindow.Height);
            };

            editor.ContentRendered += onContentRendered;

            var result = editor.ShowDialog();

            editor.ContentRendered -= onContentRendered;

            // ShowDialog gives null or false on cancel, and either leaves the array untouched.
            if (result != true)
            {
                return;
            }

            foreach (var element in editorViewModel.Rows)
            {
                viewModel.UpdateElementFixation(element.IsFixed, element.ElementIndex);
                viewModel.UpdateElementValueByIndex(element.Value, element.ElementIndex);
            }
        };

        return new InlineObjectElement(match.Length, control);
    }

    private static BooleanArrayEditorViewModel CreateEditorViewModel(
        ArrayVariableViewModel<bool> variableViewModel)
    {
        return new BooleanArrayEditorViewModel(
            new(
                variableViewModel.Values.Select(
                    (_, i) => new BooleanArrayRowViewModel(
                        variableViewModel.ArrayStartIndex,
                        i,
                        variableViewModel.VariableName,
                        variableViewModel.DisplayedVariableType))));
    }

    public override void AddVariableViewModels(IEnumerable<BaseVariableViewModel> viewModels)
    {
        foreach (var vm in viewModels.OfType<ArrayVariableViewModel<bool>>().Where(item => item.VariableType == StType.Bool))
        {
            _viewModels[vm.VariableUniqueAttribute] = vm;
        }
    }

    public override void ClearVariableViewModels()
    {
        _viewModels.Clear();
    }

    private readonly Dictionary<string, ArrayVariableViewModel<bool>> _viewModels = new();
}
