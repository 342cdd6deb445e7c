// Stand-in for the ST language library's simulator: a scalar variable of a simulated function block instance.
using StParser.Types;

namespace Jalmenex.STLanguage.Domain.Simulation;

/// <summary>
/// A scalar FB variable. It keeps its value from step to step. For a nested instance variable the
/// value is the nested instance's id (uint). A fixed variable ignores the simulator's writes.
/// </summary>
public sealed class SimulationFunctionBlockVariable : BaseSimulationFunctionBlockVariable
{
    private readonly object _defaultValue;
    private object _value;

    public SimulationFunctionBlockVariable(object value, FbVariableIdentificator identifier, StType type,
        VariableName name, string sourceFileId) : base(identifier, type, name, sourceFileId)
    {
        _defaultValue = SimulationValues.Normalize(value, type);
        _value = _defaultValue;
    }

    /// <summary>The current value; setting it is the user's edit, which applies even while fixed.</summary>
    public object DisplayedValue
    {
        get => _value;
        set => _value = SimulationValues.Normalize(value, Type);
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

    public bool IsFixed { get; private set; }

    public void FixValue() => IsFixed = true;

    public override void UnfixValue() => IsFixed = false;

    public override void ResetValueToDefault() => _value = _defaultValue;
}
