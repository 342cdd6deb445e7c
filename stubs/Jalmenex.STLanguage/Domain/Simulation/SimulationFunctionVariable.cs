// Stand-in for the ST language library's simulator: a scalar variable of a simulated function.
using StParser.Types;

namespace Jalmenex.STLanguage.Domain.Simulation;

/// <summary>
/// A scalar function variable. The value is normalised to the type's format (0u for a BOOL is
/// false). A fixed variable keeps its value: the simulator's writes to it are ignored.
/// </summary>
public sealed class SimulationFunctionVariable : BaseSimulationFunctionVariable
{
    private readonly object _defaultValue;
    private object _userValue;
    private object _value;

    public SimulationFunctionVariable(VariableName name, object? value, StType type) : base(name, type)
    {
        _defaultValue = SimulationValues.Normalize(value, type);
        _userValue = _defaultValue;
        _value = _defaultValue;
    }

    /// <summary>The value the simulator reads and writes; a write is ignored while fixed.</summary>
    public object Value
    {
        get => _value;
        set
        {
            if (!IsFixed) _value = SimulationValues.Normalize(value, Type);
        }
    }

    /// <summary>The value the user entered; it is the variable's value at the start of each step.</summary>
    public object UserValue
    {
        get => _userValue;
        set
        {
            _userValue = SimulationValues.Normalize(value, Type);
            _value = _userValue;
        }
    }

    public object DisplayedValue => _value;

    public bool IsFixed { get; private set; }

    public void FixValue() => IsFixed = true;

    public override void UnfixValue() => IsFixed = false;

    public override void ResetToUserValue()
    {
        if (!IsFixed) _value = _userValue;
    }

    public override void ResetValueToDefault()
    {
        _userValue = _defaultValue;
        _value = _defaultValue;
    }
}
