/*
 * Builds the editor's completion list from the compilation unit's variables and system constants,
 * followed by a fixed set of language snippets. Each item is wrapped as SnippetCompletionData with
 * a name, a description, an icon picked by snippet type, a SelectionRange and the lines to insert.
 * When a next provider is given, its items are appended after these, so the class can sit anywhere
 * in a chain of providers.
 */
namespace Jalmenex.STEditor.Infrastructure.Adapters.Snippets
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using ApplicationLayer;
    using ICSharpCode.AvalonEdit.CodeCompletion;
    using STLanguage;
    using STLanguage.Domain;
    using STLanguage.Domain.Compilation;
    using STLanguage.Domain.SyntaxTree;
    using STLanguage.SourceModel.Snippets;
    using STLanguage.SyntaxTree;
    using StParser.Types;

    /// <summary>
    /// Represents the default snippets provider.
    /// </summary>
    public class DefaultSnippetsProvider : BaseSnippetsProvider
    {
        #region Fields

        /// <summary>
        /// The following provider in the chain; null ends the chain here.
        /// </summary>
        private readonly ISnippetsProvider? _next;

        #endregion

        #region C'tor

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultSnippetsProvider"/> class.
        /// </summary>
        /// <param name="next">The next provider in the processing chain.</param>
        public DefaultSnippetsProvider(ISnippetsProvider? next = null)
        {
            _next = next;
        }

        #endregion

        #region ISnippetsProvider Members

        /// <inheritdoc />
        public override IEnumerable<ICompletionData> GetSnippets(SyntaxNode nodeUnderCaret, ICompilationUnit unit)
        {
            // Select and Concat are deferred, so the From conversions, and any
            // NotSupportedException they throw, run only when the result is enumerated. Items come
            // in this order: variables, constants, then predefined snippets.
            IEnumerable<SnippetCompletionData> availableSnippets = unit.Environment.GetAllVariables().Select(From)
                .Concat(unit.Environment.GetAllConstants().Select(From)).Concat(CreatePredefinedSnippets());

            if (_next != null)
            {
                return availableSnippets.Concat(_next.GetSnippets(nodeUnderCaret, unit));
            }

            return availableSnippets;
        }

        #endregion

        #region Private = Methods

        /// <summary>
        /// Multi-line snippets keep an indented line, "    ", as the body between the opening and
        /// closing keywords.
        /// </summary>
        private static IEnumerable<SnippetCompletionData> CreatePredefinedSnippets()
        {
            yield return CreatePredefinedSnippet("case", new[] { "case i of", "    ", "end_case" },
                new SelectionRange(6, 1), SnippetType.ControlStatement);
            // For one-line statements the range value equals the text length, e.g. 9 for
            // "continue;".
            yield return CreatePredefinedSnippet("continue", new[] { "continue;" },
                new SelectionRange(9), SnippetType.ControlStatement);
            yield return CreatePredefinedSnippet("exit", new[] { "exit;" }, new SelectionRange(5),
                SnippetType.ControlStatement);
            yield return CreatePredefinedSnippet("for", new[] { "for i := 0 to j do", "    ", "end_for" },
                new SelectionRange(5, 1), SnippetType.ControlStatement);
            yield return CreatePredefinedSnippet("if", new[] { "if true then", "    ", "end_if" },
                new SelectionRange(4, 4), SnippetType.ControlStatement);
            yield return CreatePredefinedSnippet("repeat", new[] { "repeat", "    ", "until true", "end_repeat" },
                new SelectionRange(7, 4, 2), SnippetType.ControlStatement);
            yield return CreatePredefinedSnippet("return", new[] { "return;" }, new SelectionRange(7),
                SnippetType.ControlStatement);
            yield return CreatePredefinedSnippet("while", new[] { "while true do", "    ", "end_while" },
                new SelectionRange(7, 4), SnippetType.ControlStatement);
            // For literals the range value is the text length plus one, e.g. 6 for "false" and 14
            // for the 13-character time literal.
            yield return CreatePredefinedSnippet("false", new[] { "false" }, new SelectionRange(6), SnippetType.Constant);
            yield return CreatePredefinedSnippet("true", new[] { "true" }, new SelectionRange(5), SnippetType.Constant);
            yield return CreatePredefinedSnippet("T#", new[] { "t#0d0h0m0s0ms" }, new SelectionRange(14),
                SnippetType.Constant);
            yield return CreatePredefinedSnippet("DT#", new[] { "dt#2000-01-01-0:00:00" }, new SelectionRange(22),
                SnippetType.Constant);
            yield return CreatePredefinedSnippet("array", new[] { "array [0..1] of udint;" }, new SelectionRange(11, 1), SnippetType.Reference);
        }

        /// <summary>
        /// The raw lines become the inserted text, while the description is rebuilt from the
        /// non-blank lines only.
        /// </summary>
        private static SnippetCompletionData CreatePredefinedSnippet(string name, string[] sourceLines,
            SelectionRange range, SnippetType type)
        {
            string LinesToDescription()
            {
                var descriptionBuilder = new StringBuilder();
                // Whitespace-only lines are skipped, so "if true then", "    ", "end_if" gives a
                // two-line description.
                foreach (string sourceLine in sourceLines.Where(l => !string.IsNullOrWhiteSpace(l)))
                {
                    descriptionBuilder.AppendLine(sourceLine);
                }

                // AppendLine leaves a line break after the last line, which the trim removes.
                return descriptionBuilder.ToString().Trim('\r', '\n');
            }

            return new SnippetCompletionData(name, LinesToDescription(), SelectImageFromType(type), range, sourceLines);
        }

        private static SnippetCompletionData From(IVariable variable)
        {
            bool isArrayDefinition = variable.Type is ArrayType;

            // Array variables are inserted with empty brackets, e.g. "buf" becomes "buf[]".
            string variableSource = isArrayDefinition ? variable.Name + "[]" : variable.Name;

            // Only local, input and in-out scopes are handled; any other scope throws
            // NotSupportedException during enumeration.
            SnippetType type = variable.Scope switch
            {
                VariableScope.Local => SnippetType.Local,
                VariableScope.Input => SnippetType.Input,
                VariableScope.InOut => SnippetType.InOut,
                _ => throw new NotSupportedException()
            };

            // The description reads "name: type". The range value is the source length for arrays
            // and one more otherwise, e.g. 5 for "buf[]" and 2 for "x".
            return new SnippetCompletionData(variable.Name, $"{variable.Name}: {variable.Type}",
                SelectImageFromType(type),
                new SelectionRange(isArrayDefinition ? variableSource.Length : variableSource.Length + 1),
                new[] { variableSource });
        }

        private static SnippetCompletionData From(SystemConstant constant)
        {
            string constantSource = constant.Name;

            // Only float constants are handled, and others throw NotSupportedException. Invariant
            // culture keeps the dot as the decimal separator on any locale.
            string value = constant switch
            {
                SystemFloatConstant sf => sf.Value.ToString(CultureInfo.InvariantCulture),
                _ => throw new NotSupportedException()
            };

            // The value appears on its own line below the name and type.
            string description = $"{constant.Name}: {constant.Type} \r\n{value}";

            return new SnippetCompletionData(constant.Name, description,
                SelectImageFromType(SnippetType.SystemConstant), new SelectionRange(constantSource.Length + 1),
                new[] { constantSource });
        }

        #endregion
    }
}
