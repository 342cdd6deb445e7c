namespace Jalmenex.STEditor.Infrastructure.Adapters.Snippets
{
    using System;
    using System.Windows.Media;
    using ICSharpCode.AvalonEdit.CodeCompletion;
    using STLanguage.SourceModel.Snippets;
    using STLanguage.SyntaxTree;

    /// <summary>
    /// Represents a documentation snippet e.g. for text completion in a texteditor.
    /// </summary>
    internal partial class DocumentationCompletionData : ICompletionData
    {
        private const string OpenBracket = "<";

        private const string CloseTag = "</";

        private const string Documentation = "///";

        #region Fields

        private readonly SelectionRange _selectionRange;

        #endregion

        #region C'tor

        public DocumentationCompletionData(string text, object description, ImageSource image,
            SelectionRange selectionRange, object? content = null)
        {
            Text = text;
            Content = content ?? text;
            Description = description;
            Image = image;
            _selectionRange = selectionRange;
        }

        #endregion

        #region ICompletionData Members

        /// <inheritdoc />
        public ImageSource Image { get; }

        /// <inheritdoc />
        public string Text { get; }

        /// <inheritdoc />
        public object Content { get; }

        /// <inheritdoc />
        public object Description { get; }

        /// <inheritdoc />
        public double Priority => 1.0;

        #endregion

        #region Private = Methods

        /// <summary>
        /// The text is scanned from the end, and the first marker found wins: "///", "&lt;/",
        /// "&lt;" or "&gt;". The "///" and "&lt;/" checks read i-1 and i-2 only where they lie inside
        /// the string.
        /// </summary>
        private static string GetLastKnownSymbolFrom(string textBeforeInLine)
        {
            if (string.IsNullOrWhiteSpace(textBeforeInLine))
            {
                return string.Empty;
            }

            for (int i = textBeforeInLine.Length - 1; i >= 0; i--)
            {
                // "///" is tested before "</" and "<" so that a documentation prefix is reported
                // as a whole and not as a lone slash.
                if (i >= 2 && textBeforeInLine[i] == '/' && textBeforeInLine[i - 1] == '/' && textBeforeInLine[i - 2] == '/')
                {
                    return textBeforeInLine.Substring(i - 2, Documentation.Length);
                }

                // "</" is tested before the plain "<" check, so a closing tag is not reported as
                // an opening bracket.
                if (i >= 1 && textBeforeInLine[i] == '/' && textBeforeInLine[i - 1] == '<')
                {
                    return textBeforeInLine.Substring(i - 1, CloseTag.Length);
                }

                if (textBeforeInLine[i] == '<')
                {
                    return textBeforeInLine.Substring(i, OpenBracket.Length);
                }

                if (textBeforeInLine[i] == '>')
                {
                    return textBeforeInLine.Substring(i, ">".Length);
                }
            }

            // Should never happen.
            throw new InvalidOperationException();
        }

        #endregion
    }
}
