// Stand-in for the ST language library's simulator: a place the interpreter reads and writes a value.
using Jalmenex.STLanguage.Domain.Simulation;
using StParser.Types;

namespace Jalmenex.STLanguage.Domain.Testing.Simulation;

/// <summary>
/// One variable as the interpreter sees it: an environment variable (whose fixed values and elements
/// ignore writes) or a temporary one (variables of called functions). Values are in the stored
/// formats (bool, uint, float); array elements are addressed by zero-based slot.
/// </summary>
internal sealed class Cell
{
    private readonly Func<object> _read;
    private readonly Action<object> _write;
    private readonly Func<int, object> _readElement;
    private readonly Action<int, object> _writeElement;
    private readonly Func<int> _length;

    private Cell(StType type, Func<object> read, Action<object> write, Func<int, object> readElement,
        Action<int, object> writeElement, Func<int> length)
    {
        Type = type;
        _read = read;
        _write = write;
        _readElement = readElement;
        _writeElement = writeElement;
        _length = length;
    }

    public StType Type { get; }

    public ArrayType? ArrayType => Type as ArrayType;

    public int Length => _length();

    public object Read() => _read();

    public void Write(object value) => _write(value);

    public object ReadElement(int slot) => _readElement(slot);

    public void WriteElement(int slot, object value) => _writeElement(slot, value);

    public static Cell For(BaseSimulationFunctionVariable variable) => variable switch
    {
        SimulationFunctionArrayVariable array => ForArray(array.Type, array.GetElement, array.SetElement, () => array.Length),
        SimulationFunctionVariable scalar => ForScalar(scalar.Type, () => scalar.Value, value => scalar.Value = value),
        _ => throw new ArgumentOutOfRangeException(nameof(variable))
    };

    public static Cell For(BaseSimulationFunctionBlockVariable variable) => variable switch
    {
        SimulationFunctionBlockArrayVariable array => ForArray(array.Type, array.GetElement, array.SetElement, () => array.Length),
        SimulationFunctionBlockVariable scalar => ForScalar(scalar.Type, () => scalar.Value, value => scalar.Value = value),
        _ => throw new ArgumentOutOfRangeException(nameof(variable))
    };

    /// <summary>A variable that lives for one call; <paramref name="value"/> is a scalar or an object[].</summary>
    public static Cell Temporary(StType type, object value)
    {
        if (type is ArrayType arrayType)
        {
            var values = (object[])value;
            return ForArray(type, slot => values[slot],
                (slot, element) => values[slot] = SimulationValues.Normalize(element, arrayType.ElementType), () => values.Length);
        }

        var current = SimulationValues.Normalize(value, type);
        return ForScalar(type, () => current, newValue => current = SimulationValues.Normalize(newValue, type));
    }

    private static Cell ForScalar(StType type, Func<object> read, Action<object> write) =>
        new(type, read, write, _ => throw NotArray(type), (_, _) => throw NotArray(type), () => 0);

    private static Cell ForArray(StType type, Func<int, object> readElement, Action<int, object> writeElement, Func<int> length) =>
        new(type, () => throw new InvalidOperationException(), _ => throw new InvalidOperationException(),
            readElement, writeElement, length);

    private static SimulationException NotArray(StType type) => new($"A {type.Name} variable cannot be indexed");
}
