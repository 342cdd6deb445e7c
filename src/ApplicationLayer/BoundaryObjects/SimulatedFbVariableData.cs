/*
 * Immutable description of one function block variable for simulation display. It holds the name,
 * the parsed ST type, the unique attribute that identifies it, and a default value typed as
 * object.
 */
using StParser.Types;

namespace Jalmenex.STEditor.ApplicationLayer.BoundaryObjects
{
    public sealed class SimulatedFbVariableData
    {
        public string Name { get; }

        public StType Type { get; }

        public string UniqueAttribute { get; }

        public object DefaultValue { get; }

        public SimulatedFbVariableData(string name, StType type, string uniqueAttribute, object defaultValue)
        {
            Name = name;
            Type = type;
            UniqueAttribute = uniqueAttribute;
            DefaultValue = defaultValue;
        }
    }
}
