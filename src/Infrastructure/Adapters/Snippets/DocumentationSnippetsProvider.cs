/*
 * Offers XML-like documentation tags when the caret sits on a documentation line, choosing the tag
 * set from the statement that line documents: a function, a function block or a variable
 * declaration. For a well-formed documentation line that statement is the node's parent; for an
 * invalid one it is the grandparent. Only when the caret is not on such a line does the request
 * pass to the next provider.
 */
namespace Jalmenex.STEditor.Infrastructure.Adapters.Snippets
{
    using System.Collections.Generic;
    using System.Linq;
    using ApplicationLayer;
    using ICSharpCode.AvalonEdit.CodeCompletion;
    using STLanguage;
    using STLanguage.Domain;
    using STLanguage.Domain.Compilation;
    using STLanguage.Domain.SyntaxTree;
    using STLanguage.SourceModel.Snippets;
    using STLanguage.SyntaxTree;
    using StParser;
    using StParser.Statements;

    /// <summary>
    /// Represents a snippets provider for the structured text documentation.
    /// </summary>
    internal class DocumentationSnippetsProvider : BaseSnippetsProvider
    {
        #region Fields

        private readonly ISnippetsProvider? _next;

        /// <summary>
        /// Tag names offered above a function. Function blocks get the same set without
        /// OutputDescription, and variable declarations get only Description.
        /// </summary>
        private readonly string[] _functionSnippetTagNames = { "Author", "Description", "GroupName", "OutputDescription", "Password" };
        private readonly string[] _functionBlockSnippetTagNames = { "Author", "Description", "GroupName", "Password" };
        private readonly string[] _variableSnippetTagNames = { "Description" };

        #endregion

        #region C'tor

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentationSnippetsProvider"/> class.
        /// </summary>
        /// <param name="next">The next provider in the processing chain.</param>
        public DocumentationSnippetsProvider(ISnippetsProvider? next = null)
        {
            _next = next;
        }

        #endregion

        #region ISnippetsProvider Members

        /// <inheritdoc />
        public override IEnumerable<ICompletionData> GetSnippets(SyntaxNode nodeUnderCaret, ICompilationUnit unit)
        {
            // If the first check fails, the second overwrites parentNode with the grandparent. A
            // documentation line whose statement is none of the three kinds yields an empty list
            // and never reaches the next provider.
            if (IsDocumentationLineNode(nodeUnderCaret, out SyntaxNode? parentNode) || IsInvalidDocumentationLineNode(nodeUnderCaret, out parentNode))
            {
                var statement = parentNode?.InnerNode;
                return statement switch
                {
                    FunctionStatement => CreateSnippets(_functionSnippetTagNames),
                    FunctionBlockStatement => CreateSnippets(_functionBlockSnippetTagNames),
                    DeclarationStatement => CreateSnippets(_variableSnippetTagNames),
                    _ => Enumerable.Empty<ICompletionData>(),
                };
            }

            if (_next != null)
            {
                return _next.GetSnippets(nodeUnderCaret, unit);
            }

            return Enumerable.Empty<SnippetCompletionData>();
        }

        #endregion

        #region Private = Methods

        private static IEnumerable<ICompletionData> CreateSnippets(IEnumerable<string> tagNames)
        {
            foreach (var tagName in tagNames)
            {
                // Each tag is inserted as an empty pair, e.g. "<Author></Author>". The bare name
                // is passed as Content, so the list shows "Author". The range value is the name
                // length plus three, e.g. 9 for "Author".
                var tagString = $"<{tagName}></{tagName}>";
                yield return new DocumentationCompletionData(tagString, tagString, SelectImageFromType(SnippetType.DocumentationTag), new SelectionRange(tagName.Length + 3, 0, 0), tagName);
            }
        }

        internal static bool IsDocumentationLineNode(SyntaxNode node, out SyntaxNode? parentNode)
        {
            // parentNode is set even when the check returns false.
            parentNode = node.Parent;
            return node.InnerNode is DocumentationLineStatement;
        }

        internal static bool IsInvalidDocumentationLineNode(SyntaxNode node, out SyntaxNode? parentNode)
        {
            parentNode = node.Parent?.Parent;
            return node.InnerNode is InvalidDocumentationStatement;
        }

        #endregion
    }
}
