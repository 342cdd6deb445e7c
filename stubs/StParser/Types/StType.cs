// Stand-in for the ST parser library's type model: the elementary ST types as shared instances,
// so that callers compare them with ==, and the array type with its declared ranges.
namespace StParser.Types;

/// <summary>
/// An ST data type. The elementary types are shared instances; a declared type name that is not
/// elementary names a function block.
/// </summary>
public class StType
{
    public static readonly StType Bool = new("BOOL");
    /// <summary>UDINT, the unsigned integer of the language.</summary>
    public static readonly StType Int = new("UDINT");
    public static readonly StType Real = new("REAL");
    /// <summary>TIME, in milliseconds.</summary>
    public static readonly StType Time = new("TIME");
    /// <summary>DT, in seconds since 2000-01-01.</summary>
    public static readonly StType DateTimeSince2000 = new("DT");
    /// <summary>The type of an untyped numeric literal.</summary>
    public static readonly StType AnyNumber = new("ANY_NUM");

    public StType(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public override string ToString() => Name;

    /// <summary>
    /// The elementary type named <paramref name="name"/> (BOOL, UDINT, REAL, TIME, DT or DATE_AND_TIME,
    /// any case), or null when the name is not elementary.
    /// </summary>
    public static StType? FromElementaryName(string name) => name.ToUpperInvariant() switch
    {
        "BOOL" => Bool,
        "UDINT" => Int,
        "REAL" => Real,
        "TIME" => Time,
        "DT" or "DATE_AND_TIME" => DateTimeSince2000,
        _ => null
    };
}

/// <summary>The type of a function block instance; <see cref="StType.Name"/> is the function block's name as written.</summary>
public sealed class FunctionBlockType : StType
{
    public FunctionBlockType(string functionBlockName)
        : base(functionBlockName)
    {
    }
}

/// <summary>One declared index range of an array, both ends inclusive.</summary>
public readonly record struct ArrayRange(int Start, int End);

/// <summary>ARRAY[a..b] OF type.</summary>
public sealed class ArrayType : StType
{
    public ArrayType(StType elementType, IReadOnlyList<ArrayRange> ranges)
        : base($"ARRAY[{string.Join(", ", ranges.Select(r => $"{r.Start}..{r.End}"))}] OF {elementType.Name}")
    {
        ElementType = elementType;
        Ranges = ranges;
    }

    public StType ElementType { get; }

    public IReadOnlyList<ArrayRange> Ranges { get; }
}
