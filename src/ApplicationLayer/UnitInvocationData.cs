/*
 * Holds a snapshot of another unit's symbols and source text lines, together with that unit's
 * source file id.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jalmenex.STEditor.ApplicationLayer {
    /// <summary>Represents the transferred data about another unit</summary>
    public class UnitInvocationData {
        public string SourceFileId { get; }

        /// <summary>Gets symbols.</summary>
        public IReadOnlyList<Jalmenex.STLanguage.Domain.SyntaxTree.Symbols.ISymbol> Symbols { get; }

        /// <summary>Gets source text lines.</summary>
        public IReadOnlyList<string> TextLines { get; }


        public UnitInvocationData(string sourceFileId,
            IEnumerable<Jalmenex.STLanguage.Domain.SyntaxTree.Symbols.ISymbol> symbols, IEnumerable<string> textLines) {
            SourceFileId = sourceFileId;
            // ToArray enumerates each sequence once and copies it. Later changes to the passed
            // collections do not show through these lists.
            Symbols = symbols.ToArray();
            TextLines = textLines.ToArray();
        }
    }
}
