// Stand-in for the ST language library's simulator: the result of one host step of a function block instance.
namespace Jalmenex.STLanguage.Application.Testing.Domain.BoundaryObjects;

/// <summary>The instance's inputs, outputs and locals after the step, by lower-case name.</summary>
public sealed class SimulateFunctionBlockResponse
{
    public SimulateFunctionBlockResponse(Dictionary<string, object> variables)
    {
        Variables = variables;
    }

    public Dictionary<string, object> Variables { get; }
}
