/*
 * Backs an editor for a boolean array, with one row per element and a three-state "all fixed"
 * value. Setting that value pushes fixation to every row. Each change to a row's IsFixed flows
 * back and recomputes the value as true, false, or null when the rows are mixed.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Jalmenex.STLanguage;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;

internal sealed class BooleanArrayEditorViewModel : ObservableRecipient
{
    public ObservableCollection<BooleanArrayRowViewModel> Rows { get; }

    public BooleanArrayEditorViewModel(ObservableCollection<BooleanArrayRowViewModel> rows)
    {
        Rows = rows;
        // Only rows present at construction are watched.
        foreach (var row in rows)
        {
            row.PropertyChanged += OnRowPropertyChanged;
        }
    }

    public bool? AreAllValuesFixed
    {
        get => _areAllValuesFixed;
        set
        {
            if (value == _areAllValuesFixed)
            {
                return;
            }

            // A null from the view flips the current value; when the current value is already
            // null, the equality check above has already returned.
            _areAllValuesFixed = value.HasValue ? value : !_areAllValuesFixed;
            OnPropertyChanged(nameof(AreAllValuesFixed));
            if (_areAllValuesFixed.HasValue)
            {
                UpdateAllValueFixation(_areAllValuesFixed.Value);
            }
        }
    }

    private bool? _areAllValuesFixed = false;
    
    private void OnRowPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(BooleanArrayRowViewModel.IsFixed))
        {
            return;
        }

        // With no rows, both checks hold, so the result is true.
        var isAllFixed = Rows.All(row => row.IsFixed);
        var isAllUnfixed = Rows.All(row => !row.IsFixed);
        _areAllValuesFixed = isAllFixed ? true : isAllUnfixed ? false : null;
        OnPropertyChanged(nameof(AreAllValuesFixed));
    }

    private void UpdateAllValueFixation(bool isFixed) => Rows.ForEach(row => row.IsFixed = isFixed);
}
