/*
 * Turns <RealVariable>key</RealVariable> markers into inline controls for registered scalar float
 * view models. A click opens a numeric dialog that changes the value and its fixed flag. Keys must
 * be registered through AddVariableViewModels first. Built controls go to AddControl, and property
 * changes are forwarded to UpdateControlsWidth until ClearVariableViewModels detaches them and
 * clears both collections.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using ICSharpCode.AvalonEdit.Rendering;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
using Jalmenex.STEditor.Infrastructure.Adapters.Validation;
using StParser.Types;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation.ElementGenerators;

internal sealed class RealVariableElementGenerator : BaseLineElementGenerator
{
    /// <summary>
    /// Matches runs of characters other than digits, comma, dot, minus, plus and E or e; it is used
    /// as the dialog's input pattern.
    /// </summary>
    private const string InputPattern = "[^0-9,\\.\\-Ee\\+]+";
    private readonly RealValueValidator _valueValidator = new RealValueValidator();
    private readonly Dictionary<string, VariableViewModel<float>> _viewModels = new();

    internal override Regex ElementRegex
    {
        get { return new Regex("<RealVariable>([\\.\\/\\w\\d]+)</RealVariable>", RegexOptions.IgnoreCase); }
    }

    public override VisualLineElement? ConstructElement(int offset)
    {
        Match match = FindMatch(offset);

        // Returns null when nothing matches, when the match is not at Index 0, or when the key is
        // not registered.
        if (!match.Success || match.Index != 0 || !_viewModels.TryGetValue(match.Groups[1].Value, out var viewModel))
        {
            return null;
        }

        VariableLineElement control = CreateInlineElement(viewModel);
        // Reused across clicks; each click reloads Value and IsFixed before the dialog opens.
        var editorViewModel = new RealVariableEditorViewModel(_valueValidator, viewModel.VariableName);

        control.PreviewMouseDown += (_, _) =>
                                    {
                                        editorViewModel.Value = viewModel.Value;
                                        editorViewModel.IsFixed = viewModel.IsFixed;
                                        var editor = new NumericVariableValueEditor(InputPattern)
                                                     {
                                                         DataContext = editorViewModel,
                                                     };

                                        SetValueEditorPosition(editor, control, editorViewModel.Width, editorViewModel.Height);

                                        // Only an accepted dialog writes back; a result of false
                                        // or null leaves the view model untouched.
                                        if (editor.ShowDialog() != true)
                                        {
                                            return;
                                        }

                                        viewModel.IsFixed = editorViewModel.IsFixed;
                                        // The dialog is filled from Value, but its result goes to
                                        // UserValue, after IsFixed has been set.
                                        viewModel.UserValue = editorViewModel.Value;
                                    };

        AddControl(control, viewModel);
        return new InlineObjectElement(match.Length, control);
    }

    public override void AddVariableViewModels(IEnumerable<BaseVariableViewModel> viewModels)
    {
        var realViewModels = viewModels.OfType<VariableViewModel<float>>().Where(item => item.VariableType == StType.Real);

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
