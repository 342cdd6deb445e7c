// Stand-in for the ST language library's simulator: a variable of a simulated function.
using StParser.Types;

namespace Jalmenex.STLanguage.Domain.Simulation;

/// <summary>
/// An argument, local or the output of a simulated function. Two variables are equal when their
/// full names are equal, so a local named like an argument is the same variable.
/// </summary>
public abstract class BaseSimulationFunctionVariable : IEquatable<BaseSimulationFunctionVariable>
{
    protected BaseSimulationFunctionVariable(VariableName fullName, StType type)
    {
        FullName = fullName;
        Type = type;
    }

    public VariableName FullName { get; }

    public StType Type { get; }

    /// <summary>"{functionName}.{identifier}".</summary>
    public string GetUniqueAttributeAsString() => $"{FullName.FunctionName}.{FullName.Name}";

    /// <summary>The current value becomes the user's value again (fixed values stay).</summary>
    public abstract void ResetToUserValue();

    /// <summary>The current and the user's value become the default again.</summary>
    public abstract void ResetValueToDefault();

    public abstract void UnfixValue();

    public bool Equals(BaseSimulationFunctionVariable? other) => other is not null && FullName.Equals(other.FullName);

    public override bool Equals(object? obj) => Equals(obj as BaseSimulationFunctionVariable);

    public override int GetHashCode() => FullName.GetHashCode();
}
