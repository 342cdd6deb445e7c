/*
 * Carries the two attribute strings for one array element reference in tagged code: one for the
 * array variable and one for its indexer.
 */
namespace Jalmenex.STEditor.ApplicationLayer.BoundaryObjects
{
    public sealed class ArrayElementTagData
    {
        public string VariableUniqueAttribute { get; }

        public string IndexerUniqueAttribute { get; }

        public ArrayElementTagData(string variableUniqueAttribute, string indexerUniqueAttribute)
        {
            VariableUniqueAttribute = variableUniqueAttribute;
            IndexerUniqueAttribute = indexerUniqueAttribute;
        }
    }
}
