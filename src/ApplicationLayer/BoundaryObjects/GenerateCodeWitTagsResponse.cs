/*
 * Pairs source text generated with simulation tags with the array element references found in it.
 * IGenerateCodeWithTagsService returns this shape, and ISimulationEditor accepts the same
 * ArrayElementTagData items.
 */
using System.Collections.Generic;

namespace Jalmenex.STEditor.ApplicationLayer.BoundaryObjects
{
    public sealed class GenerateCodeWitTagsResponse
    {
        public string CodeWithTags { get; }

        public IReadOnlyCollection<ArrayElementTagData> ArrayElementInvocations { get; }

        public GenerateCodeWitTagsResponse(string codeWithTags, IReadOnlyCollection<ArrayElementTagData> arrayElementInvocations)
        {
            CodeWithTags = codeWithTags;
            ArrayElementInvocations = arrayElementInvocations;
        }
    }
}
