/*
 * Turns BooleanArrayElement tags in the simulation text into clickable inline controls, one per
 * element of a boolean array. View models registered through AddVariableViewModels are looked up
 * by the key the tag captures. Clicking a control opens a modal boolean editor. On apply, the
 * fixation flag and the value are written back to the element at the index read when the click
 * began.
 */
using ICSharpCode.AvalonEdit.Rendering;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation.ElementGenerators;

internal sealed class BooleanArrayElementInlineControlGenerator : BaseLineElementGenerator
{
    internal override Regex ElementRegex => new Regex(@"<BooleanArrayElement>([\.\/\w\d\[\]]+)</BooleanArrayElement>", RegexOptions.IgnoreCase);
    private readonly Dictionary<string, ArrayElementViewModel<bool>> _viewModels = new();

    public override VisualLineElement? ConstructElement(int offset)
    {
        Match m = FindMatch(offset);
        // An element is built only when the match starts exactly at the requested offset and its
        // captured key names a registered view model. Returning null leaves the text as it is.
        if (!m.Success || m.Index != 0 || !_viewModels.TryGetValue(m.Groups[1].Value, out var viewModel))
        {
            return null;
        }

        VariableLineElement control = CreateInlineElement(viewModel);
        BooleanVariableEditorViewModel editorViewModel = new(viewModel.VariableName);

        control.PreviewMouseDown += (_, _) =>
        {
            if (!viewModel.IsElementIndexInRange)
            {
                return;
            }

            int elementIndex = viewModel.ElementIndex;
            editorViewModel.Value = viewModel.ElementValue;
            editorViewModel.IsFixed = viewModel.IsFixed;
            editorViewModel.VariableName = $"{viewModel.VariableName}[{elementIndex}]";
            BooleanVariableValueEditor editor = new BooleanVariableValueEditor
            {
                DataContext = editorViewModel
            };
            SetValueEditorPosition(editor, control, editorViewModel.Width, editorViewModel.Height);

            if (editor.ShowDialog() != true)
            {
                return;
            }

            viewModel.UpdateElementFixationByIndex(editorViewModel.IsFixed, elementIndex);
            viewModel.UpdateElementValueByIndex(editorViewModel.Value, elementIndex);
        };

        // The element's length is the whole match, so the control replaces the entire tag.
        return new InlineObjectElement(m.Length, control);
    }

    public override void AddVariableViewModels(IEnumerable<BaseVariableViewModel> viewModels)
    {
        // Only boolean array element view models whose variable type is Bool are kept; a repeated
        // key replaces the earlier entry.
        foreach (var item in viewModels.OfType<ArrayElementViewModel<bool>>().Where(item => item.VariableType == StParser.Types.StType.Bool))
        {
            _viewModels[item.VariableUniqueAttribute] = item;
        }
    }

    public override void ClearVariableViewModels()
    {
        _viewModels.Clear();
    }
}
