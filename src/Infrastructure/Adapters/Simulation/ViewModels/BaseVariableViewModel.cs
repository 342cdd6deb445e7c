/*
 * Common base for the variable rows shown during simulation. It stores what identifies the
 * variable to UpdateSimulationVariableService and sends fix and unfix requests when IsFixed
 * changes. It also derives one display State and a width based on text from members that
 * subclasses supply.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Jalmenex.STEditor.ApplicationLayer.Simulation;
using StParser.Types;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;

public abstract class BaseVariableViewModel : ObservableRecipient
{
    private const double TextPadding = 16;
    private const double CharacterWidthToFontSizeRatio = 0.57;
    /// <summary>
    /// Subclasses clear this field directly in ResetToDefault, which bypasses the setter and its
    /// service call.
    /// </summary>
    protected bool _isFixed;
    public readonly string SourceFileId;
    public readonly string VariableUniqueAttribute;
    protected readonly UpdateSimulationVariableService UpdateVariableService;

    protected BaseVariableViewModel(string sourceFileId, string variableUniqueAttribute, string variableName, StType variableType,
        UpdateSimulationVariableService updateVariableService)
    {
        SourceFileId = sourceFileId;
        VariableUniqueAttribute = variableUniqueAttribute;
        UpdateVariableService = updateVariableService;
        VariableName = variableName;
        VariableType = variableType;
    }

    protected abstract bool IsPartiallyFixed { get; }
    public abstract string DisplayedValue { get; }
    public string VariableName { get; }
    public StType VariableType { get; }
    protected virtual bool IsIncorrect => false;

    public virtual bool IsFixed
    {
        get => _isFixed;
        set
        {
            // Setting the same value again sends nothing to the service.
            if (_isFixed == value)
            {
                return;
            }

            _isFixed = value;
            if (_isFixed)
            {
                UpdateVariableService.FixValue(SourceFileId, VariableUniqueAttribute);
            }
            else
            {
                UpdateVariableService.UnfixValue(SourceFileId, VariableUniqueAttribute);
            }

            OnPropertyChanged(nameof(State));
        }
    }

    protected virtual bool IsChangedByUser { get; set; }

    public VariableValueState State
    {
        // The checks run in priority order: Incorrect, then Fixed, then PartiallyFixed, then
        // ChangedByUser, otherwise Default.
        get
        {
            if (IsIncorrect)
            {
                return VariableValueState.Incorrect;
            }

            if (IsFixed)
            {
                return VariableValueState.Fixed;
            }

            if (IsPartiallyFixed)
            {
                return VariableValueState.PartiallyFixed;
            }

            return IsChangedByUser ? VariableValueState.ChangedByUser : VariableValueState.Default;
        }
    }

    protected virtual double MinWidth => 50;
    public double FontSize => 12.0;
    /// <summary>
    /// This is not raised here; VariableViewModel raises a Width change whenever its Value is
    /// assigned.
    /// </summary>
    public double Width => GetWidth();

    private double GetWidth()
    {
        // Example: a 10-character value gives 12 × 0.57 × 10 + 16 = 84.4, while TRUE gives 43.36,
        // which is raised to the minimum of 50.
        var width = FontSize * CharacterWidthToFontSizeRatio * DisplayedValue.Length + TextPadding;
        return width < MinWidth ? MinWidth : width;
    }

    public abstract void UpdateDisplayedValue(object newValue);
    public abstract void ResetToDefault();
}
