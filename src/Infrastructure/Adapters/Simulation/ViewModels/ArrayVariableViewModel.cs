/*
 * Holds a simulated array variable in parallel arrays of equal length. For each element it keeps
 * the default, the value the user last typed, the value currently shown, a changed-by-user flag
 * and a fixation flag. Public methods take indices in the declared range and subtract
 * ArrayStartIndex to reach slots, and UpdateSimulationVariableService is given those zero-based
 * slots. UpdateDisplayedValue brings in simulation results, and ResetToDefault restores the
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalmenex.STEditor.ApplicationLayer.Simulation;
using Jalmenex.STEditor.Properties;
using Jalmenex.STLanguage;
using StParser.Types;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;

internal sealed class ArrayVariableViewModel<T> : BaseVariableViewModel
    where T : struct
{
    private readonly T[] _defaultValues;
    private readonly T[] _userValues;
    private readonly T[] _values;
    private readonly bool[] _isValueChanged;
    private readonly bool[] _fixation;

    public string DisplayedVariableType { get; }
    public int ArrayStartIndex { get; }
    /// <summary>
    /// Example: a start of 1 with five elements gives an end index of 5.
    /// </summary>
    public int ArrayEndIndex => ArrayStartIndex + _values.Length - 1;

    public ArrayVariableViewModel(string sourceFileId, string variableUniqueAttribute,
        UpdateSimulationVariableService updateVariableService, string variableName, StType variableType,
        string displayedVariableType, IReadOnlyCollection<T> defaultValues, int arrayStartIndex)
        : base(sourceFileId, variableUniqueAttribute, variableName, variableType, updateVariableService)
    {
        DisplayedVariableType = displayedVariableType;
        _defaultValues = defaultValues.ToArray();
        _userValues = defaultValues.ToArray();
        _values = defaultValues.ToArray();
        _fixation = new bool[_defaultValues.Length];
        _isValueChanged = new bool[_defaultValues.Length];
        ArrayStartIndex = arrayStartIndex;
    }

    public override bool IsFixed
    {
        // True only when every element is fixed, and also for an empty array, because All holds
        // when there are no elements.
        get => _fixation.All(item => item);
        set
        {
            // Only elements whose flag differs are sent to the service, so a bulk fix skips
            // elements that are already fixed.
            for (var i = 0; i < _fixation.Length; i++)
            {
                if (_fixation[i] != value)
                {
                    UpdateArrayElementFixation(value, i);
                }
            }

            OnPropertyChanged(nameof(State));
        }
    }

    protected override double MinWidth => 70;
    public IEnumerable<T> Values => _values;
    public IEnumerable<bool> Fixation => _fixation;
    protected override bool IsPartiallyFixed => _fixation.Any(item => item);
    public override string DisplayedValue => Resources.Edit;

    public void UpdateElementFixation(bool fixation, int elementIndex)
    {
        // Example: with a start of 1, element 3 is slot 2; an index outside the declared range
        // throws IndexOutOfRangeException.
        var index = elementIndex - ArrayStartIndex;
        if (_fixation[index] == fixation)
        {
            return;
        }

        UpdateArrayElementFixation(fixation, index);
        OnPropertyChanged(nameof(State));
        OnPropertyChanged(nameof(Fixation));
    }

    public void UpdateElementValueByIndex(T value, int elementIndex)
    {
        var index = elementIndex - ArrayStartIndex;
        // Nothing is sent or marked when both the user value and the shown value already equal the
        // new one.
        if (_userValues[index].Equals(value) && _values[index].Equals(value))
        {
            return;
        }

        IsChangedByUser = true;
        _isValueChanged[index] = true;
        _userValues[index] = value;
        _values[index] = value;
        UpdateVariableService.SetNewUserValueByIndex(value, SourceFileId,
            VariableUniqueAttribute, index);
        OnPropertyChanged(nameof(State));
        OnPropertyChanged(nameof(DisplayedValue));
        OnPropertyChanged(nameof(Values));
    }

    public T GetElementValueByIndex(int elementIndex) => _values[elementIndex - ArrayStartIndex];

    public bool GetElementFixationByIndex(int elementIndex) => _fixation[elementIndex - ArrayStartIndex];

    public bool IsElementChangedByIndex(int elementIndex) => _isValueChanged[elementIndex - ArrayStartIndex];

    private void UpdateArrayElementFixation(bool fixation, int elementIndex)
    {
        _fixation[elementIndex] = fixation;
        if (fixation)
        {
            UpdateVariableService.FixElementValueByIndex(SourceFileId, VariableUniqueAttribute, elementIndex);
        }
        else
        {
            UpdateVariableService.UnfixElementValueByIndex(SourceFileId, VariableUniqueAttribute, elementIndex);
        }
    }

    public override void UpdateDisplayedValue(object newValue)
    {
        // Flags are cleared before the comparison, so incoming simulation values remove the
        // changed-by-user look even when the values are unchanged.
        for (var i = 0; i < _isValueChanged.Length; i++)
        {
            _isValueChanged[i] = false;
        }

        IsChangedByUser = false;
        OnPropertyChanged(nameof(State));
        // newValue must be an object[] of boxed T with at least as many items as the array; only
        // _values changes, and _userValues keeps what the user last typed.
        var newValues = ((object[])newValue).Cast<T>().ToArray();
        if (newValues.SequenceEqual(_values))
        {
            return;
        }

        Array.Copy(newValues, _values, _values.Length);
        OnPropertyChanged(nameof(Values));
    }

    public override void ResetToDefault()
    {
        for (var i = 0; i < _isValueChanged.Length; i++)
        {
            _isValueChanged[i] = false;
        }

        IsChangedByUser = false;
        // Skips the rest when nothing is fixed and both the user values and the shown values
        // already match the defaults.
        if (!IsPartiallyFixed && _userValues.SequenceEqual(_defaultValues) && Values.SequenceEqual(_defaultValues))
        {
            OnPropertyChanged(nameof(State));
            return;
        }

        _isFixed = false;
        for (var i = 0; i < _values.Length; i++)
        {
            // Fixation is cleared directly here, not through UpdateArrayElementFixation, so this
            // method sends no per-element unfix call to the service.
            _fixation[i] = false;
            _values[i] = _defaultValues[i];
            _userValues[i] = _defaultValues[i];
        }

        OnPropertyChanged(nameof(State));
        OnPropertyChanged(nameof(Values));
        OnPropertyChanged(nameof(DisplayedValue));
        OnPropertyChanged(nameof(Fixation));
    }
}
