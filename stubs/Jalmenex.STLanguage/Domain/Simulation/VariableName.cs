// Stand-in for the ST language library's simulator: the name of a simulated variable and its owning unit.
namespace Jalmenex.STLanguage.Domain.Simulation;

/// <summary>
/// A variable's identifier together with the function (or FB type) that declares it. ST names are
/// case-insensitive, so equality ignores case.
/// </summary>
public sealed class VariableName : IEquatable<VariableName>
{
    public VariableName(string identifier, string functionName)
    {
        Name = identifier;
        FunctionName = functionName;
    }

    /// <summary>The identifier of the variable.</summary>
    public string Name { get; }

    public string FunctionName { get; }

    public bool Equals(VariableName? other) =>
        other is not null &&
        string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) &&
        string.Equals(FunctionName, other.FunctionName, StringComparison.OrdinalIgnoreCase);

    public override bool Equals(object? obj) => Equals(obj as VariableName);

    public override int GetHashCode() =>
        HashCode.Combine(Name.ToLowerInvariant(), FunctionName.ToLowerInvariant());

    public override string ToString() => $"{FunctionName}.{Name}";
}
