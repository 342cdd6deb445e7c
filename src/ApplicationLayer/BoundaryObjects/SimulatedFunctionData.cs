/*
 * Holds a function's simulation data: one variable set apart as Output, plus a Variables list, all
 * as SimulatedFunctionVariableData.
 */
using System.Collections.Generic;

namespace Jalmenex.STEditor.ApplicationLayer.BoundaryObjects
{
    public sealed class SimulatedFunctionData
    {
        public SimulatedFunctionVariableData Output { get; }

        public IReadOnlyList<SimulatedFunctionVariableData> Variables { get; }

        public SimulatedFunctionData(SimulatedFunctionVariableData output, IReadOnlyList<SimulatedFunctionVariableData> variables)
        {
            Output = output;
            Variables = variables;
        }
    }
}
