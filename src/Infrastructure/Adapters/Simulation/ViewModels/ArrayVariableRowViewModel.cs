/*
 * Holds one row of the array editor: its position, the element index and display name derived from
 * the array's start index, the row's value editor, and a fixation flag that announces every
 * change.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels
{
    internal sealed class ArrayVariableRowViewModel : ObservableRecipient
    {
        private bool _isFixed;

        public int RowIndex { get; }
        public int ElementIndex { get; }
        public string ElementName { get; }
        public NumericVariableEditorViewModel ValueEditorViewModel { get; }
        public bool IsFixed
        {
            get => _isFixed;
            set
            {
                // The notice is raised on every set, even when the value is unchanged, so
                // listeners always re-evaluate.
                _isFixed = value;
                OnPropertyChanged(nameof(IsFixed));
            }
        }
        public string VariableType { get; }


        public ArrayVariableRowViewModel(int startIndex, int rowIndex, string variableName, string variableType, NumericVariableEditorViewModel valueEditorViewModel)
        {
            RowIndex = rowIndex;
            // Rows count from 0, but element indexes follow the array's start. For start 1, row 0
            // is element 1 and is named "arr[1]" for a variable called arr.
            ElementIndex = RowIndex + startIndex;
            ElementName = $"{variableName}[{ElementIndex}]";
            VariableType = variableType;
            ValueEditorViewModel = valueEditorViewModel;
        }
    }
}
