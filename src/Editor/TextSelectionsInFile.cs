using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;

namespace Jalmenex.STEditor.Editor
{
    /// <summary>
    /// Список сегментов для определнного файла.
    /// </summary>
    public class TextSelectionsInFile
    {
        /// <summary>
        /// Список сегментов.
        /// </summary>
        public IEnumerable<TextSegment> Selections { get; }

        /// <summary>
        /// Имя файла, в котором лежат сегменты.
        /// </summary>
        public string SourceFile { get; }

        /// <summary>
        /// Создаёт новый объект.
        /// </summary>
        /// <param name="selections">Список сегментов.</param>
        /// <param name="sourceFile">Имя файла.</param>
        public TextSelectionsInFile(IEnumerable<TextSegment> selections, string sourceFile)
        {
            // The sequence is stored without copying, so a lazy enumerable is evaluated again on
            // each read.
            Selections = selections;
            SourceFile = sourceFile;
        }
    }
}
