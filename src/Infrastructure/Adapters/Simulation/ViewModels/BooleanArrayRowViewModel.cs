/*
 * One row of the boolean array editor, holding an element index and label derived from the start
 * index plus an editable value and fixation flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;

internal sealed class BooleanArrayRowViewModel : ObservableRecipient
{
    private bool _isFixed;
    public int RowIndex { get; }
    public int ElementIndex { get; }
    public string ElementName { get; }
    public bool Value { get; set; }

    public bool IsFixed
    {
        get => _isFixed;
        set
        {
            // Raises a change even when the value is the same, and the array editor recomputes its
            // summary each time.
            _isFixed = value;
            OnPropertyChanged(nameof(IsFixed));
        }
    }

    public string VariableType { get; }

    public BooleanArrayRowViewModel(int startIndex, int rowIndex, string variableName, string variableType)
    {
        RowIndex = rowIndex;
        ElementIndex = startIndex + rowIndex;
        // Example: name x, start 1 and row 0 give x[1].
        ElementName = $"{variableName}[{ElementIndex}]";
        VariableType = variableType;
    }
}
