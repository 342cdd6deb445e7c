// Stand-in for the ST language library's simulator: a variable of a simulated function block instance.
using StParser.Types;

namespace Jalmenex.STLanguage.Domain.Simulation;

/// <summary>
/// An input, output, local or nested-instance variable of one FB instance. Name.FunctionName is the
/// FB type name; SourceFileId is the file of that FB type.
/// </summary>
public abstract class BaseSimulationFunctionBlockVariable
{
    protected BaseSimulationFunctionBlockVariable(FbVariableIdentificator identifier, StType type, VariableName name,
        string sourceFileId)
    {
        Identifier = identifier;
        Type = type;
        Name = name;
        SourceFileId = sourceFileId;
    }

    public VariableName Name { get; }

    public StType Type { get; }

    public string SourceFileId { get; }

    public FbVariableIdentificator Identifier { get; }

    /// <summary>"{FbInstanceId}.{VariableIndex}", as UpdateSimulationVariableService reads it back.</summary>
    public string GetUniqueAttributeAsString() => $"{Identifier.FbInstanceId}.{Identifier.VariableIndex}";

    public abstract void ResetValueToDefault();

    public abstract void UnfixValue();
}
