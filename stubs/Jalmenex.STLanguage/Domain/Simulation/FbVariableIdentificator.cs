// Stand-in for the ST language library's simulator: the key of a function block variable.
namespace Jalmenex.STLanguage.Domain.Simulation;

/// <summary>Variable index within one FB instance, and that instance's id; equal by value.</summary>
public sealed record FbVariableIdentificator
{
    public FbVariableIdentificator(int variableIndex, int fbInstanceId)
    {
        VariableIndex = variableIndex;
        FbInstanceId = fbInstanceId;
    }

    public int VariableIndex { get; }

    public int FbInstanceId { get; }
}
