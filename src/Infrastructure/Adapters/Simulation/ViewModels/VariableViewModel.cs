/*
 * Holds a scalar simulated variable: its default, the last value the user set, and the value
 * currently shown, with text from an IVariableValueConverter. User edits go to
 * UpdateSimulationVariableService at once. UpdateDisplayedValue takes in values from the
 * simulation, and ResetToDefault returns to the default.
 */
using Jalmenex.STEditor.ApplicationLayer.Simulation;
using Jalmenex.STEditor.Infrastructure.Adapters.Converters;
using StParser.Types;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels
{
    internal sealed class VariableViewModel<T> : BaseVariableViewModel
        where T : struct
    {
        private readonly T _defaultValue;
        private readonly IVariableValueConverter<T> _valueConverter;
        private T _userValue;
        private T _value;

        public VariableViewModel(string sourceFileId, string variableUniqueAttribute, string variableName, StType variableType,
            UpdateSimulationVariableService updateVariableService, IVariableValueConverter<T> valueConverter, T defaultValue)
            : base(sourceFileId, variableUniqueAttribute, variableName, variableType, updateVariableService)
        {
            _valueConverter = valueConverter;
            _defaultValue = defaultValue;
            _userValue = defaultValue;
            // Goes through the setter so that the initial value also raises a Width change.
            Value = defaultValue;
        }

        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                // Width derives from the displayed text, so it is refreshed on every assignment.
                OnPropertyChanged(nameof(Width));
            }
        }

        public T UserValue
        {
            get => _userValue;
            set
            {
                // Nothing is sent or marked when both the user value and the shown value already
                // equal the new value.
                if (_userValue.Equals(value) && Value.Equals(value))
                {
                    return;
                }

                IsChangedByUser = true;
                OnPropertyChanged(nameof(State));
                _userValue = value;
                Value = value;
                UpdateVariableService.SetNewUserValue(value, SourceFileId,
                    VariableUniqueAttribute);
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(DisplayedValue));
            }
        }

        protected override bool IsPartiallyFixed => false;
        public override string DisplayedValue => _valueConverter.ConvertToString(Value);

        public override void UpdateDisplayedValue(object newValue)
        {
            IsChangedByUser = false;
            OnPropertyChanged(nameof(State));
            // newValue must be a boxed T, and any other type throws InvalidCastException;
            // _userValue stays as the user last set it.
            var value = (T)newValue;
            if (Value.Equals(value))
            {
                return;
            }

            Value = value;
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(DisplayedValue));
        }

        public override void ResetToDefault()
        {
            IsChangedByUser = false;
            // Cleared through the field, so no unfix request reaches the service from here.
            _isFixed = false;
            // State is raised before the early return, so the changed and fixed look is always
            // cleared.
            OnPropertyChanged(nameof(State));
            if (_userValue.Equals(_defaultValue) && Value.Equals(_defaultValue))
            {
                return;
            }

            _userValue = _defaultValue;
            Value = _defaultValue;
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(DisplayedValue));
        }
    }

}
