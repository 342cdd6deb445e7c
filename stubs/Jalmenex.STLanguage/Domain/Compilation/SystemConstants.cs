// Stand-in for the ST language library: the constants every unit can read.
using StParser.Types;

namespace Jalmenex.STLanguage.Domain.Compilation;

/// <summary>A constant every unit can read by name.</summary>
public abstract class SystemConstant
{
    protected SystemConstant(string name, StType type)
    {
        Name = name;
        Type = type;
    }

    public string Name { get; }

    public StType Type { get; }
}

/// <summary>A REAL system constant.</summary>
public sealed class SystemFloatConstant : SystemConstant
{
    public SystemFloatConstant(string name, float value) : base(name, StType.Real)
    {
        Value = value;
    }

    public float Value { get; }
}

/// <summary>The system constants: PI.</summary>
public static class SystemConstants
{
    public static IReadOnlyList<SystemConstant> All { get; } = new SystemConstant[] { new SystemFloatConstant("PI", MathF.PI) };

    public static SystemConstant? Find(string name) =>
        All.FirstOrDefault(constant => string.Equals(constant.Name, name, StringComparison.OrdinalIgnoreCase));
}
