/*
 * Suggests function block types while a variable is being declared inside a function block. The
 * first root node of the unit's syntax tree decides whether the unit is a function block, and the
 * caret's enclosing VariableStatement must have no declaration type. The unit's own template is
 * left out by a case-insensitive name match, and the next provider's items follow.
 */
namespace Jalmenex.STEditor.Infrastructure.Adapters.Snippets
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ApplicationLayer;
    using ICSharpCode.AvalonEdit.CodeCompletion;
    using STLanguage;
    using STLanguage.Domain.Compilation;
    using STLanguage.SourceModel.Snippets;
    using STLanguage.SyntaxTree;
    using StParser;
    using StParser.Statements;

    /// <summary>
    /// Represents the function block completion provider.
    /// </summary>
    public class FunctionBlockSnippetsProvider : BaseSnippetsProvider
    {
        #region Fields

        private readonly ISnippetsProvider? _next;

        #endregion

        #region C'tor

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionBlockSnippetsProvider"/> class.
        /// </summary>
        /// <param name="next">The next provider in the processing chain.</param>
        public FunctionBlockSnippetsProvider(ISnippetsProvider? next = null)
        {
            _next = next;
        }

        #endregion

        #region ISnippetsProvider Members

        /// <inheritdoc />
        public override IEnumerable<ICompletionData> GetSnippets(SyntaxNode nodeUnderCaret, ICompilationUnit unit)
        {
            IEnumerable<SnippetCompletionData> GetSnippets()
            {
                // The local function is not an iterator, so an empty syntax tree throws
                // InvalidOperationException as soon as GetSnippets is called, not on enumeration.
                SyntaxNode? firstRootNode = unit.AST.RootNodes.FirstOrDefault();
                if (firstRootNode == null)
                {
                    throw new InvalidOperationException();
                }

                VariableStatement? variableStatement = nodeUnderCaret.FindInParents<VariableStatement>();
                // The property pattern also fails when no enclosing VariableStatement is found.
                if (firstRootNode.InnerNode is FunctionBlockStatement && variableStatement is { Type: DeclarationType.None })
                {
                    return unit.Environment.GetAllFunctionBlockTemplates().Where(f => !string.Equals(f.Name, unit.Name, StringComparison.OrdinalIgnoreCase)).Select(From);
                }

                return Enumerable.Empty<SnippetCompletionData>();
            }

            if (_next != null)
            {
                return GetSnippets().Concat(_next.GetSnippets(nodeUnderCaret, unit));
            }

            return GetSnippets();
        }

        #endregion

        #region Private = Methods

        /// <summary>
        /// The range value is the name length plus one, e.g. 4 for "TON". The description comes
        /// from the base class's CreateFbDescription.
        /// </summary>
        private SnippetCompletionData From(FunctionBlockTemplate functionBlock)
        {
            return new SnippetCompletionData(functionBlock.Name, CreateFbDescription(functionBlock),
                SelectImageFromType(SnippetType.FunctionBlock),
                new SelectionRange(functionBlock.Name.Length + 1), new[] { functionBlock.Name ?? string.Empty });
        }

        #endregion
    }
}
