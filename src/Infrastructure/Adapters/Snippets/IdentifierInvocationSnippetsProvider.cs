/*
 * Offers a function block instance's input and output variable names as completion entries when
 * the node under the caret refers to that instance, and otherwise hands the request to the next
 * provider in the chain or returns nothing. The instance name comes from one of three syntax
 * shapes: an invocation statement, a variable on the value side of an assignment whose target is a
 * dotted function-block access, or a dotted variable access. That name is resolved in the
 * compilation unit's environment to a variable, and the variable's type name to a function block
 * template whose variables become entries.
 */
using ICSharpCode.AvalonEdit.CodeCompletion;
using Jalmenex.STEditor.ApplicationLayer;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.SourceModel.Snippets;
using Jalmenex.STLanguage.SyntaxTree;
using StParser.Expressions;
using StParser.Statements;
using System.Collections.Generic;
using System.Linq;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Snippets;

/// <summary>
/// Handles the request itself or forwards it to the optional next provider, so providers can be
/// chained.
/// </summary>
internal class IdentifierInvocationSnippetsProvider : BaseSnippetsProvider
{
    private readonly ISnippetsProvider _next;

    public IdentifierInvocationSnippetsProvider(ISnippetsProvider next = null)
    {
        _next = next;
    }

    public override IEnumerable<ICompletionData> GetSnippets(SyntaxNode nodeUnderCaret, ICompilationUnit unit)
    {
        // The checks run in order and the first match supplies the instance name.
        if (IsIdentifierInvocation(nodeUnderCaret, out var fbInstanceName) ||
            IsInputFbVariable(nodeUnderCaret, out fbInstanceName) ||
            IsOutputFbVariable(nodeUnderCaret, out fbInstanceName))
        {
            // Once any check matches, this provider answers even if the lookups find nothing, so
            // the next provider is not consulted.
            return GetFbSnippets();
        }

        return _next?.GetSnippets(nodeUnderCaret, unit) ?? Enumerable.Empty<SnippetCompletionData>();

        // An iterator, so the environment lookups run only when the caller enumerates the result.
        IEnumerable<SnippetCompletionData> GetFbSnippets()
        {
            var variable = unit.Environment.GetVariable(fbInstanceName);

            if (variable == null)
                yield break;

            // The template is found through the variable's declared type name, not the instance
            // name.
            var fb = unit.Environment.GetFunctionBlockTemplate(variable.Type.Name);

            if (fb == null)
                yield break;

            foreach (var input in fb.InputVariables)
            {
                yield return From(input, fb, SnippetType.InputVariable);
            }
            foreach (var output in fb.OutputVariables)
            {
                yield return From(output, fb, SnippetType.OutputVariable);
            }
        }
    }

    private static bool IsIdentifierInvocation(SyntaxNode node, out string fbInstanceName)
    {
        if (node.InnerNode is IdentifierInvocationStatement invocation)
        {
            fbInstanceName = invocation.Name;
            return true;
        }
        fbInstanceName = string.Empty;
        return false;
    }

    private static bool IsInputFbVariable(SyntaxNode node, out string fbInstanceName)
    {
        if (node.InnerNode is VariableExpression)
        {
            // The instance name is taken from the assignment target, the identifier before its
            // dot, not from the variable under the caret.
            if (node.Parent?.InnerNode is AssignmentStatement assignment)
            {
                if (!assignment.Expression.Equals(node.InnerNode))        //Not to catch something I am assigning
                {
                    if (assignment.Target is StParser.Assignment.IFunctionBlockAccessAssignmentTarget fb)
                    {
                        fbInstanceName = fb.IdentifierNameBeforeDot;
                        return true;
                    }
                }
            }
        }
        fbInstanceName = string.Empty;
        return false;
    }

    private static bool IsOutputFbVariable(SyntaxNode node, out string fbInstanceName)
    {
        // Any dotted access counts, and the identifier before the dot is assumed to be the
        // instance.
        if (node.InnerNode is IVariableAccessByDotExpression accessByDotExpression)
        {
            fbInstanceName = accessByDotExpression.IdentifierNameBeforeDot;
            return true;
        }
        fbInstanceName = string.Empty;
        return false;
    }

    private SnippetCompletionData From(FunctionBlockTemplateVariable fbVariable, FunctionBlockTemplate fb, SnippetType type)
    {
        // Each entry inserts only the variable name and leaves the caret one character past it:
        // for a name "IN1" the start is 4, so the caret sits four columns after the replacement
        // start.
        return new SnippetCompletionData(text: fbVariable.Name,
                                         description: CreateFbDescription(fb),
                                         image: SelectImageFromType(type),
                                         selectionRange: new SelectionRange(fbVariable.Name.Length + 1, 0, 0),
                                         snippet: new string[] { fbVariable.Name });
    }
}
