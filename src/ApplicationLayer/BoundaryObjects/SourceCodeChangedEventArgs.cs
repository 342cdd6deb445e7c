/*
 * Describes one edit in an editor: the full source text, the compilation unit it belongs to, the
 * newly typed text and the caret offset.
 */
namespace Jalmenex.STEditor.ApplicationLayer.BoundaryObjects
{
    public class SourceCodeChangedEventArgs
    {
        public string CompilationUnitId { get; }

        public string SourceCode { get; }

        public string NewText { get; }

        public int CaretOffset { get; }

        /// <summary>
        /// Source code comes first and the unit id second, the reverse of the property order;
        /// because both are strings, swapping them still compiles.
        /// </summary>
        public SourceCodeChangedEventArgs(string sourceCode, string compilationUnitId, string newText, int caretOffset)
        {
            SourceCode = sourceCode;
            CompilationUnitId = compilationUnitId;
            NewText = newText;
            CaretOffset = caretOffset;
        }
    }
}
