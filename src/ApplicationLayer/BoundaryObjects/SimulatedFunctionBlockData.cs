/*
 * Groups a function block's own variables with variable lists keyed by string for nested entries.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jalmenex.STEditor.ApplicationLayer.BoundaryObjects
{
    public sealed class SimulatedFunctionBlockData
    {
        public IReadOnlyList<SimulatedFbVariableData> Variables { get; }

        public IReadOnlyDictionary<string, IReadOnlyList<SimulatedFbVariableData>> NestedVariables { get; }

        public SimulatedFunctionBlockData(
            IReadOnlyList<SimulatedFbVariableData> variables,
            IReadOnlyDictionary<string, IReadOnlyList<SimulatedFbVariableData>> nestedVariables)
        {
            Variables = variables;
            // The keys are copied into a new dictionary and lowercased, so callers must look up
            // with lowercased keys. Two keys that differ only in case, such as "Timer" and
            // "timer", make ToDictionary throw ArgumentException.
            NestedVariables = nestedVariables.ToDictionary(pair => pair.Key.ToLower(), pair => pair.Value);
        }
    }
}
