/*
 * Backs an editor that lists every element of an array as a row, with one three-state "all fixed"
 * value. Setting that value fixes or unfixes every row. Each row's IsFixed change recomputes it as
 * true, false, or null when the rows are mixed. Apply is enabled only while every row's value
 * editor allows it, and changes to that flag are re-raised.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Jalmenex.STLanguage;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels
{
    internal sealed class ArrayVariableEditorViewModel : ObservableRecipient
    {
        /// <summary>
        /// null stands for a mix of fixed and unfixed rows.
        /// </summary>
        private bool? _areAllValuesFixed = false;

        public ObservableCollection<ArrayVariableRowViewModel> Rows { get; }
        public bool IsApplyEnabled => Rows.All(row => row.ValueEditorViewModel.IsApplyEnabled);
        public bool? AreAllValuesFixed
        {
            get => _areAllValuesFixed;
            set
            {
                if (value == _areAllValuesFixed)
                {
                    return;
                }

                // A null written while the value is true or false flips it instead: true becomes
                // false and false becomes true. A mixed state can therefore only come from the
                // rows, never from this setter.
                if (value is null && _areAllValuesFixed is not null)
                {
                    _areAllValuesFixed = _areAllValuesFixed == false;
                }
                else
                {
                    _areAllValuesFixed = value;
                }

                OnPropertyChanged(nameof(AreAllValuesFixed));
                if (_areAllValuesFixed is not null)
                {
                    UpdateAllValueFixation(_areAllValuesFixed.Value);
                }
            }
        }

        public ArrayVariableEditorViewModel(ObservableCollection<ArrayVariableRowViewModel> rows)
        {
            Rows = rows;

            foreach (var row in rows)
            {
                row.ValueEditorViewModel.PropertyChanged += OnValueEditorViewModelPropertyChanged;
                row.PropertyChanged += OnRowPropertyChanged;
            }
        }

        private void OnRowPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ArrayVariableRowViewModel.IsFixed):
                    var areAllValuesFixed = Rows.All(row => row.IsFixed);
                    var areAllValuesNotFixed = Rows.All(row => row.IsFixed is false);

                    // The field is written directly, not through the property, so recomputing from
                    // the rows never pushes fixation back into them. With no rows, All is true and
                    // the value becomes true.
                    _areAllValuesFixed = areAllValuesFixed
                        ? true
                        : areAllValuesNotFixed
                            ? false
                            : null;

                    OnPropertyChanged(nameof(AreAllValuesFixed));
                    break;
            }
        }

        private void OnValueEditorViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IsApplyEnabled):
                    OnPropertyChanged(nameof(IsApplyEnabled));
                    break;
            }
        }

        private void UpdateAllValueFixation(bool isFixed)
        {
            // Each row's setter raises IsFixed, so the value is recomputed once per row during the
            // loop and settles on the requested state once every row is set.
            Rows.ForEach(row => row.IsFixed = isFixed);
        }
    }
}
