// Stand-in for the ST language library's simulator: an array variable of a simulated function.
using StParser.Types;

namespace Jalmenex.STLanguage.Domain.Simulation;

/// <summary>
/// An array function variable: an object[] of the element type's format, indexed by zero-based
/// slot. A fixed element keeps its value: the simulator's writes to it are ignored.
/// </summary>
public sealed class SimulationFunctionArrayVariable : BaseSimulationFunctionVariable
{
    private readonly object[] _defaultValues;
    private readonly object[] _userValues;
    private readonly object[] _values;
    private readonly bool[] _fixed;

    /// <param name="values">Any array of element values, e.g. a uint[] of zeros or an object[].</param>
    public SimulationFunctionArrayVariable(VariableName name, StType type, Array values) : base(name, type)
    {
        ArrayType = SimulationValues.AsArrayType(type);
        _defaultValues = SimulationValues.NormalizeArray(values, ArrayType.ElementType);
        _userValues = (object[])_defaultValues.Clone();
        _values = (object[])_defaultValues.Clone();
        _fixed = new bool[_values.Length];
    }

    public ArrayType ArrayType { get; }

    public int Length => _values.Length;

    /// <summary>A copy of the current element values.</summary>
    public object[] DisplayedValues => (object[])_values.Clone();

    public object GetElement(int slot) => _values[slot];

    /// <summary>The simulator's write; ignored for a fixed element.</summary>
    public void SetElement(int slot, object value)
    {
        if (!_fixed[slot]) _values[slot] = SimulationValues.Normalize(value, ArrayType.ElementType);
    }

    public bool IsElementFixed(int slot) => _fixed[slot];

    public void SetUserValueByIndex(object value, int index)
    {
        _userValues[index] = SimulationValues.Normalize(value, ArrayType.ElementType);
        _values[index] = _userValues[index];
    }

    public void UpdateValueFixationByIndex(int index, bool isFixed) => _fixed[index] = isFixed;

    public override void UnfixValue() => Array.Clear(_fixed);

    public override void ResetToUserValue()
    {
        for (var i = 0; i < _values.Length; i++)
        {
            if (!_fixed[i]) _values[i] = _userValues[i];
        }
    }

    public override void ResetValueToDefault()
    {
        Array.Copy(_defaultValues, _userValues, _defaultValues.Length);
        Array.Copy(_defaultValues, _values, _defaultValues.Length);
    }
}
