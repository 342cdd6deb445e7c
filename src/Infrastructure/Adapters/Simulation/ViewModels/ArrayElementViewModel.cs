/*
 * Presents one array element as a variable row, at a fixed index or at the index held in another
 * uint variable. It keeps no value of its own. Value, fixation and changed state are read from and
 * written to the owning array view model at the current index. The element re-raises change
 * notifications whenever the array or the indexer changes, so bound views re-read it. When the
 * current index falls outside the array bounds, it shows "???", reports itself incorrect and
 * ignores fixation changes.
 */
using Jalmenex.STEditor.Infrastructure.Adapters.Converters;
using Jalmenex.STEditor.ApplicationLayer.Simulation;
using StParser.Types;
using System.Runtime.CompilerServices;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels
{
    internal sealed class ArrayElementViewModel<T> : BaseVariableViewModel where T: struct
    {
        private const string IncorrectValue = "???";
        /// <summary>
        /// Used only when no indexer view model was given; otherwise the indexer's current value
        /// wins.
        /// </summary>
        private readonly int _elementIndex;
        private readonly IVariableValueConverter<T> _valueConverter;

        private ArrayVariableViewModel<T> ArrayViewModel { get; }
        private VariableViewModel<uint> IndexerViewModel { get; }

        public ArrayElementViewModel(
            string sourceFileId,
            string variableUniqueAttribute,
            string variableName,
            StType variableType,
            UpdateSimulationVariableService updateVariableService,
            IVariableValueConverter<T> valueConverter,
            ArrayVariableViewModel<T> arrayViewModel,
            VariableViewModel<uint> indexerViewModel = null,
            int elementIndex = 0)
            : base(sourceFileId, variableUniqueAttribute, variableName, variableType, updateVariableService)
        {
            ArrayViewModel = arrayViewModel;
            IndexerViewModel = indexerViewModel;
            _elementIndex = elementIndex;
            _valueConverter = valueConverter;

            // Subscribing in the constructor means the element follows changes to the array, and
            // to its indexer if any, from the moment it exists.
            ArrayViewModel.PropertyChanged += OnArrayViewModelPropertyChanged;
            if (IndexerViewModel != null)
            {
                IndexerViewModel.PropertyChanged += OnIndexerViewModelPropertyChanged;
            }
        }

        /// <summary>
        /// A new indexer Value moves the element to another index, so displayed value, state and
        /// width all need re-reading. The second case compares against nameof of this class's
        /// IsFixed, which is the same "IsFixed" text the indexer raises.
        /// </summary>
        private void OnIndexerViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IndexerViewModel.Value):
                    OnPropertyChanged(nameof(DisplayedValue));
                    OnPropertyChanged(nameof(State));
                    OnPropertyChanged(nameof(Width));
                    break;
                case nameof(IsFixed):
                    OnPropertyChanged(nameof(State));
                    break;
            }
        }
        /// <summary>
        /// A change of Values may change what sits at the current index. A change of the array's
        /// State affects only this element's state.
        /// </summary>
        private void OnArrayViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ArrayViewModel.Values):
                    OnPropertyChanged(nameof(DisplayedValue));
                    OnPropertyChanged(nameof(State));
                    OnPropertyChanged(nameof(Width));
                    break;
                case nameof(ArrayViewModel.State):
                    OnPropertyChanged(nameof(State));
                    break;
            }
        }

        /// <summary>
        /// Out of range, the getter reports false without asking the array, and the setter returns
        /// without writing. For example, with bounds 1..5 and an indexer value of 9, fixation
        /// cannot be toggled.
        /// </summary>
        public override bool IsFixed
        {
            get => IsElementIndexInRange && ArrayViewModel.GetElementFixationByIndex(ElementIndex);
            set
            {
                if (IsElementIndexInRange is false)
                {
                    return;
                }

                UpdateFixation(value, ElementIndex);
            }
        }

        protected override bool IsPartiallyFixed => false;

        protected override bool IsChangedByUser => ArrayViewModel.IsElementChangedByIndex(ElementIndex);

        protected override bool IsIncorrect => IsElementIndexInRange is false;

        public override string DisplayedValue
        {
            get => IsElementIndexInRange
                ? _valueConverter.ConvertToString(ElementValue)
                : IncorrectValue;
        }

        /// <summary>
        /// With an indexer, the index follows its live Value. For example, a value of 4 selects
        /// element 4 until the indexer changes.
        /// </summary>
        public int ElementIndex => IndexerViewModel is not null
            ? (int)IndexerViewModel.Value
            : _elementIndex;

        public T ElementValue => ArrayViewModel.GetElementValueByIndex(ElementIndex);

        /// <summary>
        /// Writes at the index given by the caller, which need not be ElementIndex, and then
        /// refreshes this element's state and text.
        /// </summary>
        public void UpdateElementValueByIndex(T value, int elementIndex)
        {
            ArrayViewModel.UpdateElementValueByIndex(value, elementIndex);
            OnPropertyChanged(nameof(State));
            OnPropertyChanged(nameof(DisplayedValue));
        }

        public void UpdateElementFixationByIndex(bool isFixed, int elementIndex)
        {
            UpdateFixation(isFixed, elementIndex);
        }

        /// <summary>
        /// Shared by the IsFixed setter and the public method. The array view model holds the
        /// fixation, and this element only re-announces its own state and text.
        /// </summary>
        private void UpdateFixation(bool isFixed, int elementIndex)
        {
            ArrayViewModel.UpdateElementFixation(isFixed, elementIndex);
            OnPropertyChanged(nameof(State));
            OnPropertyChanged(nameof(DisplayedValue));
        }

        /// <summary>
        /// Both bounds are inclusive: for start 1 and end 5, indexes 1 to 5 are in range and 0 or 6
        /// are not.
        /// </summary>
        public bool IsElementIndexInRange => ElementIndex >= ArrayViewModel.ArrayStartIndex && ElementIndex <= ArrayViewModel.ArrayEndIndex;

        /// <summary>
        /// The value lives in the array view model, so these base hooks change nothing on an
        /// element.
        /// </summary>
        public override void UpdateDisplayedValue(object newValue)
        {
        }

        public override void ResetToDefault()
        {
        }
    }
}
