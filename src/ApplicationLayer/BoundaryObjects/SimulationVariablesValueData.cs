/*
 * Carries a batch of current variable values for one source file as two parallel lists.
 */
using System;
using System.Collections.Generic;

namespace Jalmenex.STEditor.ApplicationLayer.BoundaryObjects
{
    public sealed class SimulationVariablesValueData
    {
        public SimulationVariablesValueData(string sourceFileId, IReadOnlyList<object> variableValues, IReadOnlyList<string> variableUniqueAttributes)
        {
            // The lists pair up by position, so value i belongs to attribute i. A count mismatch,
            // such as 3 values for 2 attributes, throws InvalidOperationException.
            if (variableValues.Count != variableUniqueAttributes.Count)
            {
                throw new InvalidOperationException();
            }

            SourceFileId = sourceFileId;
            VariableValues = variableValues;
            VariableUniqueAttributes = variableUniqueAttributes;
        }

        public string SourceFileId { get; }
        public IReadOnlyList<object> VariableValues { get; }

        public IReadOnlyList<string> VariableUniqueAttributes { get; }
    }
}
