/*
 * Produces tagged source text for simulation, with one method for a function and its variables and
 * another for a function block.
 */
using Jalmenex.STEditor.ApplicationLayer.BoundaryObjects;

namespace Jalmenex.STEditor.ApplicationLayer.Simulation
{
    public interface IGenerateCodeWithTagsService
    {
        GenerateCodeWitTagsResponse GenerateCodeWithTagsForFunction(string sourceCode, SimulatedFunctionData function);

        GenerateCodeWitTagsResponse GenerateCodeWithTagsForFb(string sourceCode, SimulatedFunctionBlockData variablesData);
    }
}
