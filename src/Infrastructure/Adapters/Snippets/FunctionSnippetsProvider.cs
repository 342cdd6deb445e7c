/*
 * Suggests callable functions when the unit is a function or a function block, judged by the inner
 * node of its first syntax root. The unit's own function is excluded by a case-insensitive name
 * match, and the next provider's items are appended after these.
 */
namespace Jalmenex.STEditor.Infrastructure.Adapters.Snippets
{
    using System;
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
    using StParser.Statements;

    /// <summary>
    /// Represents the function completion provider.
    /// </summary>
    public class FunctionSnippetsProvider : BaseSnippetsProvider
    {
        #region Fields

        private readonly ISnippetsProvider? _next;

        #endregion

        #region C'tor

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionSnippetsProvider"/> class.
        /// </summary>
        /// <param name="next">The next provider in the processing chain.</param>
        public FunctionSnippetsProvider(ISnippetsProvider? next = null)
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
                // With no root nodes, FirstOrDefault gives null and the type pattern fails, so an
                // empty tree simply yields no functions.
                if (unit.AST.RootNodes.Select(n => n.InnerNode).FirstOrDefault() is
                    FunctionStatement or FunctionBlockStatement)
                {
                    return unit.Environment.GetAllFunctions().Where(f => !string.Equals(f.Name, unit.Name, StringComparison.OrdinalIgnoreCase)).Select(From);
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

        private SnippetCompletionData From(IFunction function)
        {
            // An empty sequence is passed as the second list of variables.
            string argumentDescription = CreateArgsDescription(function.Arguments, Enumerable.Empty<IVariable>());

            string outputDescription = CreateDescription(function.Documentation.OutputDescription);

            // The description starts with a "FUNCTION name: type" header, followed by the output
            // description, a blank line and the argument list.
            string description = $"FUNCTION {function.Name}: {function.Type}{outputDescription}{Environment.NewLine}{Environment.NewLine}{argumentDescription}";

            // The name is inserted with empty parentheses, and the range value is the name length
            // plus two, e.g. 5 for "ABS()".
            return new SnippetCompletionData(function.Name, description,
                SelectImageFromType(SnippetType.Function),
                new SelectionRange(function.Name.Length + 2), new[] { function.Name + "()" });
        }

        #endregion
    }
}
