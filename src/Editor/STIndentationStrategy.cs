/*
 * Indents a new line by lexing only the previous line. If that line contains any opening token
 * type, the new line's leading whitespace becomes the previous line's leading whitespace plus two
 * spaces. Otherwise, and for the first line, AvalonEdit's default strategy applies.
 */
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Indentation;
using StParser;

namespace Jalmenex.STEditor.Editor
{
    public class STIndentationStrategy : DefaultIndentationStrategy
    {
        private static readonly string _indentation = new string(' ', 2);

        private static readonly TokenType[] _indentTokens = new[]
        {
            TokenType.MainStatement,
            TokenType.Function,
            TokenType.FuncBlock,
            TokenType.OpenPars3,
            TokenType.FuncBlock,
            TokenType.FunctionBlock,
        };

        private static readonly TokenType[] _closingTokens = new[]
        {
            TokenType.EndIfStatement,
            TokenType.ElsIfStatement,
            TokenType.ElseStatement,
            TokenType.EndFunction,
            TokenType.EndFunctionBlock,
            TokenType.EndMainStatement,
            TokenType.End3,

            TokenType.EndCase,
            TokenType.EndFor,
            TokenType.EndWhile,
            TokenType.EndRepeat,
        };

        public override void IndentLine(TextDocument document, DocumentLine line)
        {
            if (line.PreviousLine == null)
            {
                base.IndentLine(document, line);
                return;
            }

            var lexer = new Lexer();
            var tokens = lexer.Analyze(document.GetText(line.PreviousLine)).Select(t => t.Type);
            // Intersect keeps only the token types present in both sequences, so one opening token
            // anywhere on the line is enough.
            var hasOpenTokens = _indentTokens.Intersect(tokens).Any();

            if (hasOpenTokens)
            {
                var previousLineSpaces =
                    TextUtilities.GetWhitespaceAfter(document, line.PreviousLine.Offset);
                var previousLineSpacesString = document.GetText(previousLineSpaces);

                var lineSpaces =
                    TextUtilities.GetWhitespaceAfter(document, line.Offset);

                // Example: a previous line indented by two spaces that holds an opening token
                // gives the new line four spaces, whatever whitespace it had before.
                document.Replace(lineSpaces.Offset, lineSpaces.Length,
                    previousLineSpacesString + _indentation,
                    OffsetChangeMappingType.RemoveAndInsert);
            }
            else
            {
                base.IndentLine(document, line);
            }
        }
    }
}
