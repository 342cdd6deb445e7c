/*
 * Lists the input and output variables of a function block instance after a dot. When the node
 * under the caret is an incomplete access or assignment written with a dot, the name before the
 * dot is looked up as a variable. Its type name then finds a function block template, whose inputs
 * and then outputs become snippets. Any other node is passed to the next provider, or yields an
 * empty list at the end of the chain.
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
    using StParser.Expressions;
    using StParser.Statements;

    /// <summary>
    /// Represents the snippets about a function block's in/output variables.
    /// </summary>
    /// <seealso cref="ISnippetsProvider" />
    public class FunctionBlockVariableAccessSnippetsProvider : BaseSnippetsProvider
    {
        #region Fields

        private readonly ISnippetsProvider? _next;

        #endregion

        #region C'tor

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionBlockVariableAccessSnippetsProvider"/> class.
        /// </summary>
        /// <param name="next">The next provider in the processing chain.</param>
        public FunctionBlockVariableAccessSnippetsProvider(ISnippetsProvider? next = null)
        {
            _next = next;
        }

        #endregion

        #region ISnippetsProvider Members

        /// <inheritdoc />
        public override IEnumerable<ICompletionData> GetSnippets(SyntaxNode nodeUnderCaret, ICompilationUnit unit)
        {
            // Once the node is a dot access, this provider alone answers, even when the instance
            // or its template is not found and the list comes out empty.
            if (IsFunctionBlockVariableAccess(nodeUnderCaret, unit, out string fbInstanceName))
            {
                return CreateSnippets(unit, fbInstanceName);
            }

            // Chain of responsibility.
            return _next?.GetSnippets(nodeUnderCaret, unit) ?? Enumerable.Empty<SnippetCompletionData>();
        }

        /// <summary>
        /// Both dot forms are handled alike: the variable is resolved by the name before the dot,
        /// and its own Name is handed out whether or not the lookup succeeds.
        /// </summary>
        private static bool IsFunctionBlockVariableAccess(SyntaxNode node, ICompilationUnit unit,
            out string fbInstanceName)
        {
            switch (node.InnerNode)
            {
                case InvalidAssignmentByDotStatement invalidAssignment:
                    {
                        Variable? fb = unit.Environment.GetVariable(invalidAssignment.Name);
                        fbInstanceName = fb != null ? fb.Name : string.Empty;
                        return true;
                    }
                case InvalidAccessByDotExpression invalidAccess:
                    {
                        Variable? fb = unit.Environment.GetVariable(invalidAccess.Name);
                        fbInstanceName = fb != null ? fb.Name : string.Empty;
                        return true;
                    }
                default:
                    fbInstanceName = string.Empty;
                    return false;
            }
        }

        /// <summary>
        /// An iterator, so both lookups run only when the caller enumerates the result; it resolves
        /// the variable again by the name found earlier.
        /// </summary>
        private IEnumerable<SnippetCompletionData> CreateSnippets(ICompilationUnit unit, string fbInstanceName)
        {
            Variable? fbVariable = unit.Environment.GetVariable(fbInstanceName);
            if (fbVariable == null)
            {
                yield break;
            }

            FunctionBlockTemplate? fbTemplate;
            // The instance's type name is the template key, so a variable whose type has no
            // template yields nothing.
            fbTemplate = unit.Environment.GetFunctionBlockTemplate(fbVariable.Type.Name);
            if (fbTemplate == null)
            {
                yield break;
            }

            foreach (var inputVariable in fbTemplate.InputVariables)
            {
                yield return From(inputVariable, fbTemplate, SnippetType.FunctionBlockInput);
            }

            foreach (var outputVariable in fbTemplate.OutputVariables)
            {
                yield return From(outputVariable, fbTemplate, SnippetType.FunctionBlockOutput);
            }
        }

        /// <summary>
        /// Every member gets the description of the whole function block rather than one of its
        /// own. The range value is the member name length plus one.
        /// </summary>
        private SnippetCompletionData From(IVariable fbVariable, FunctionBlockTemplate fb, SnippetType type)
        {
            return new SnippetCompletionData(fbVariable.Name, CreateFbDescription(fb),
                SelectImageFromType(type),
                new SelectionRange(fbVariable.Name.Length + 1), new[] { fbVariable.Name });
        }

        #endregion
    }
}
