// Stand-in for the ST language library's simulator: the value formats of simulated variables.
using System.Globalization;
using StParser.Types;

namespace Jalmenex.STLanguage.Domain.Simulation;

/// <summary>
/// BOOL is bool, REAL is float, UDINT/TIME/DT (and untyped numbers) are uint; any other type
/// (a function block type) keeps the value it is given.
/// </summary>
internal static class SimulationValues
{
    public static object Normalize(object? value, StType type)
    {
        if (type == StType.Bool)
        {
            return value switch
            {
                bool b => b,
                null => false,
                _ => Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0
            };
        }

        if (type == StType.Real)
        {
            return value switch
            {
                float f => f,
                bool b => b ? 1f : 0f,
                null => 0f,
                _ => Convert.ToSingle(value, CultureInfo.InvariantCulture)
            };
        }

        if (IsUnsigned(type))
        {
            return value switch
            {
                uint u => u,
                bool b => b ? 1u : 0u,
                null => 0u,
                float or double => unchecked((uint)(long)Convert.ToDouble(value, CultureInfo.InvariantCulture)),
                _ => unchecked((uint)Convert.ToInt64(value, CultureInfo.InvariantCulture))
            };
        }

        return value ?? 0u;
    }

    public static bool IsUnsigned(StType type) =>
        type == StType.Int || type == StType.Time || type == StType.DateTimeSince2000 || type == StType.AnyNumber;

    /// <summary>The values as an object[] of the element type's format.</summary>
    public static object[] NormalizeArray(System.Collections.IEnumerable values, StType elementType) =>
        values.Cast<object?>().Select(value => Normalize(value, elementType)).ToArray();

    public static ArrayType AsArrayType(StType type) =>
        type as ArrayType ?? throw new ArgumentException($"{type.Name} is not an array type.", nameof(type));
}
