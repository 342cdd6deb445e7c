/*
 * Turns <RealArrayElement>key</RealArrayElement> markers in the editor text into inline controls
 * for registered float array element view models. A click on a control opens a numeric dialog that
 * edits that single element. ConstructElement builds a control only for a key already registered
 * through AddVariableViewModels. Each control goes to AddControl, and property changes on
 * registered view models are forwarded to UpdateControlsWidth until ClearVariableViewModels
 * detaches them.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using ICSharpCode.AvalonEdit.Rendering;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
using Jalmenex.STEditor.Infrastructure.Adapters.Validation;
using StParser.Types;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation.ElementGenerators;

internal sealed class RealArrayElementInlineControlGenerator : BaseLineElementGenerator
{
    /// <summary>
    /// Matches runs of characters other than digits, comma, dot, minus, plus and E or e; the dialog
    /// receives it as its input pattern.
    /// </summary>
    private const string InputPattern = "[^0-9,\\.\\-Ee\\+]+";
    private readonly RealValueValidator _valueValidator = new RealValueValidator();
    private readonly Dictionary<string, ArrayElementViewModel<float>> _viewModels = new();

    internal override Regex ElementRegex
    {
        // A new Regex is built on each read; group 1 is the key and may contain dots, slashes,
        // word characters and square brackets, as in a.b[3].
        get { return new Regex("<RealArrayElement>([\\.\\/\\w\\d\\[\\]]+)</RealArrayElement>", RegexOptions.IgnoreCase); }
    }

    public override VisualLineElement? ConstructElement(int offset)
    {
        Match match = FindMatch(offset);

        // Returns null when nothing matches, when the match does not start at Index 0, or when the
        // key is not registered.
        if (!match.Success || match.Index != 0 || !_viewModels.TryGetValue(match.Groups[1].Value, out var viewModel))
        {
            return null;
        }

        VariableLineElement control = CreateInlineElement(viewModel);
        // Made once per element and reused across clicks; the click handler reloads its fields
        // each time, so a cancelled edit does not carry over.
        var editorViewModel = new RealVariableEditorViewModel(_valueValidator, viewModel.VariableName);

        control.PreviewMouseDown += (_, _) =>
                                    {
                                        if (!viewModel.IsElementIndexInRange)
                                        {
                                            return;
                                        }

                                        // Read once so that the dialog title and both write-backs
                                        // target the same element.
                                        int elementIndex = viewModel.ElementIndex;
                                        editorViewModel.Value = viewModel.ElementValue;
                                        editorViewModel.IsFixed = viewModel.IsFixed;
                                        editorViewModel.VariableName = $"{viewModel.VariableName}[{elementIndex}]";
                                        var editor = new NumericVariableValueEditor(InputPattern)
                                                     {
                                                         DataContext = editorViewModel,
                                                     };

                                        SetValueEditorPosition(editor, control, editorViewModel.Width, editorViewModel.Height);

                                        // False and null both count as cancelled, and nothing is
                                        // written back.
                                        if (editor.ShowDialog() != true)
                                        {
                                            return;
                                        }

                                        viewModel.UpdateElementFixationByIndex(editorViewModel.IsFixed, elementIndex);
                                        viewModel.UpdateElementValueByIndex(editorViewModel.Value, elementIndex);
                                    };

        AddControl(control, viewModel);
        return new InlineObjectElement(match.Length, control);
    }

    public override void AddVariableViewModels(IEnumerable<BaseVariableViewModel> viewModels)
    {
        var realViewModels = viewModels.OfType<ArrayElementViewModel<float>>().Where(item => item.VariableType == StType.Real);

        foreach (var viewModel in realViewModels)
        {
            // A later view model with the same key replaces the earlier one in the lookup.
            _viewModels[viewModel.VariableUniqueAttribute] = viewModel;
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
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
