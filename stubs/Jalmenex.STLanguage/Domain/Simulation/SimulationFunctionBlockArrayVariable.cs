// Stand-in for the ST language library's simulator: an array variable of a simulated function block instance.
using StParser.Types;

namespace Jalmenex.STLanguage.Domain.Simulation;

/// <summary>
/// An array FB variable: an object[] of the element type's format, indexed by zero-based slot. A
/// fixed element ignores the simulator's writes.
/// </summary>
public sealed class SimulationFunctionBlockArrayVariable : BaseSimulationFunctionBlockVariable
{
    private readonly object[] _defaultValues;
    private readonly object[] _values;
    private readonly bool[] _fixed;

    public SimulationFunctionBlockArrayVariable(object[] values, FbVariableIdentificator identifier, ArrayType type,
        VariableName name, string sourceFileId) : base(identifier, type, name, sourceFileId)
    {
        ArrayType = type;
        _defaultValues = SimulationValues.NormalizeArray(values, type.ElementType);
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

    /// <summary>The user's edit of one element; applies even while the element is fixed.</summary>
    public void UpdateDisplayedValueByIndex(object value, int index) =>
        _values[index] = SimulationValues.Normalize(value, ArrayType.ElementType);

    public void FixValueByIndex(int index) => _fixed[index] = true;

    public void UnfixValueByIndex(int index) => _fixed[index] = false;

    public override void UnfixValue() => Array.Clear(_fixed);

    public override void ResetValueToDefault() => Array.Copy(_defaultValues, _values, _defaultValues.Length);
}
