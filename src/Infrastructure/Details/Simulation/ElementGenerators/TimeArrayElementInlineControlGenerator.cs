/*
 * Turns <TimeArrayElement>key</TimeArrayElement> markers into inline controls for registered time
 * array element view models whose values are uint. A click opens a numeric dialog that edits that
 * single element through a validator and a time converter. Only keys registered through
 * AddVariableViewModels get a control. Each control goes to AddControl, and property changes reach
 * UpdateControlsWidth until ClearVariableViewModels detaches them and empties both collections.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using ICSharpCode.AvalonEdit.Rendering;
using Jalmenex.STEditor.Infrastructure.Adapters.Converters;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
using Jalmenex.STEditor.Infrastructure.Adapters.Validation;
using StParser.Types;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation.ElementGenerators;

internal sealed class TimeArrayElementInlineControlGenerator : BaseLineElementGenerator
{
    /// <summary>
    /// Matches runs of characters other than digits, #, and the letters T, D, H, M and S in either
    /// case; it is given to the dialog as its input pattern.
    /// </summary>
    private const string InputPattern = "[^0-9#TtDdHhMmSs]+";
    private readonly TimeValueValidator _valueValidator = new TimeValueValidator();
    private readonly TimeValueConverter _valueConverter = new TimeValueConverter();
    private readonly Dictionary<string, ArrayElementViewModel<uint>> _viewModels = new();

    internal override Regex ElementRegex
    {
        // A new Regex is built on each read; group 1 is the key and may hold dots, slashes, word
        // characters and square brackets.
        get { return new Regex("<TimeArrayElement>([\\.\\/\\w\\d\\[\\]]+)</TimeArrayElement>", RegexOptions.IgnoreCase); }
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
        // One dialog view model per element, sharing this generator's validator and converter; it
        // is reloaded on every click.
        var editorViewModel = new TimeVariableEditorViewModel(_valueValidator, _valueConverter, viewModel.VariableName);

        control.PreviewMouseDown += (_, _) =>
                                    {
                                        // Clicks do nothing while the element index is outside the
                                        // array.
                                        if (!viewModel.IsElementIndexInRange)
                                        {
                                            return;
                                        }

                                        // Read once so that the title and both write-backs use the
                                        // same element.
                                        int elementIndex = viewModel.ElementIndex;
                                        editorViewModel.Value = viewModel.ElementValue;
                                        editorViewModel.IsFixed = viewModel.IsFixed;
                                        editorViewModel.VariableName = $"{viewModel.VariableName}[{elementIndex}]";
                                        var editor = new NumericVariableValueEditor(InputPattern)
                                                     {
                                                         DataContext = editorViewModel,
                                                     };

                                        SetValueEditorPosition(editor, control, editorViewModel.Width, editorViewModel.Height);

                                        // False and null both mean cancelled, and nothing is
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
        // Both the uint element type and StType.Time must match; other uint element view models
        // are skipped.
        var timeViewModels = viewModels.OfType<ArrayElementViewModel<uint>>().Where(item => item.VariableType == StType.Time);

        foreach (var viewModel in timeViewModels)
        {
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
