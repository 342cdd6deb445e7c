/*
 * Rewrites Structured Text source for simulation. Every token is copied unchanged, and a tag
 * naming a variable's unique attribute and value type is inserted right after each variable
 * reference. Both public entry points build a lowercase name lookup, tokenize the text into word
 * runs and single characters with line numbers, and walk the tokens once. The function walk also
 * treats later uses of the function's own name as its output, and the function-block walk also
 * resolves members of nested function-block instances. Comments pass through untagged. Array
 * accesses are tagged after their closing bracket through a pending-tag map keyed by token index,
 * and each element tag is also recorded in a list returned with the code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Jalmenex.STEditor.ApplicationLayer.BoundaryObjects;
using Jalmenex.STEditor.ApplicationLayer.Simulation;
using StParser.Types;

#nullable disable

namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation
{
    /// <summary>
    /// Holds no instance state: every working value lives in locals of each call, and the static
    /// arrays below are only read.
    /// </summary>
    internal sealed class GenerateCodeWithTagsService : IGenerateCodeWithTagsService
    {
        /// <summary>
        /// A line comment is recognized only when two of these single-slash tokens sit directly
        /// next to each other.
        /// </summary>
        private const string CommentSectionStart    = "/";
        private const string InvocationBeginToken        = "(";
        private const string InvocationEndToken          = ")";
        /// <summary>
        /// The assignment ":=" is stored in two halves because the tokenizer emits every non-word
        /// character as its own token.
        /// </summary>
        private const string AssignationTokenFirstPart   = ":";
        private const string AssignationTokenSecondPart  = "=";
        private const string InvocationArgumentsSplitter = ",";
        private const string EmptySpace                  = " ";
        /// <summary>
        /// Only CRLF splits lines; a lone LF stays inside its line as an ordinary one-character
        /// token.
        /// </summary>
        private const string LineSplitter = "\r\n";
        private const string ArrayRangeStart = "[";
        private const string ArrayRangeEnd   = "]";
        private const string DotToken                   = ".";
        /// <summary>
        /// Kept as separate one-character tokens, matching how the tokenizer splits "(*" and "*)".
        /// </summary>
        private static readonly string[] MultilineCommentBeginTokens = { "(", "*" };
        private static readonly string[] MultilineCommentEndTokens = { "*", ")" };

        /// <summary>
        /// Two variables whose names differ only by case make ToDictionary throw ArgumentException
        /// before any tagging starts.
        /// </summary>
        public GenerateCodeWitTagsResponse GenerateCodeWithTagsForFunction(
            string sourceCode,
            SimulatedFunctionData function)
        {
            // Se convierten a minúsculas porque los nombres de variables son case-insensitive
            var variables = function.Variables.ToDictionary(
                variable => variable.Name.ToLower(),
                variable => variable
                );

            // Materialized into an array because the walkers index tokens directly and look ahead
            // and behind.
            var tokens = TokenizeCode(sourceCode).ToArray();

            // Filled as a side effect by the array tagging helpers, in the order the array names
            // are met.
            var arrayElementsInvocations = new List<ArrayElementTagData>();

            var processedCode = ProcessFunction(tokens, function.Output, variables, arrayElementsInvocations);

            return new GenerateCodeWitTagsResponse(processedCode, arrayElementsInvocations);
        }

        /// <summary>
        /// Same pipeline as the function variant, but it also passes the nested instance members,
        /// keyed by lowercase instance name.
        /// </summary>
        public GenerateCodeWitTagsResponse GenerateCodeWithTagsForFb(
            string sourceCode,
            SimulatedFunctionBlockData functionBlockData)
        {
            // Se convierten a minúsculas porque los nombres de variables son case-insensitive
            var variables = functionBlockData.Variables.ToDictionary(
                variable => variable.Name.ToLower(),
                variable => variable
            );

            var tokens = TokenizeCode(sourceCode).ToArray();

            var arrayElementsInvocations = new List<ArrayElementTagData>();

            var processedCode = ProcessFunctionBlock(tokens, variables, functionBlockData.NestedVariables, arrayElementsInvocations);

            return new GenerateCodeWitTagsResponse(processedCode, arrayElementsInvocations);
        }

        /// <summary>
        /// Walks the tokens once, copying each one and then deciding whether a tag follows it; tags
        /// for array accesses are deferred to the closing bracket through tagsToPutLater.
        /// </summary>
        private static string ProcessFunction(
            IReadOnlyList<Token> tokens,
            SimulatedFunctionVariableData functionOutput,
            IReadOnlyDictionary<string, SimulatedFunctionVariableData> variables,
            List<ArrayElementTagData> arrayElementsInvocations)
        {
            // The first occurrence of the function name is left untagged, taken to be the
            // declaration header; later occurrences refer to the output value.
            var isFirstFunctionInvocation = true;
            // Maps a token index to tag text that must be appended right after that token, used so
            // an array tag follows its closing "]".
            var tagsToPutLater = new Dictionary<int, string>();

            var processedCode = new StringBuilder();

            for (var i = 0; i < tokens.Count; i++)
            {
                // The token is always written first, so the result is the original text with tags
                // inserted and nothing removed.
                processedCode.Append(tokens[i].Value);

                // A pending tag here means this token closes an array access; the tag is written
                // and no other check runs on the bracket.
                if (tagsToPutLater.Count > 0 && tagsToPutLater.TryGetValue(i, out var tag))
                {
                    processedCode.Append(tag);
                    tagsToPutLater.Remove(i);

                    continue;
                }

                // Comment checks run before the name lookup, so names inside comments never get
                // tags.
                if (IsMultilineCommentSection(tokens, i))
                {
                    SkipMultilineCommentSection(processedCode, tokens, ref i);
                    continue;
                }

                if (IsCommentSection(tokens, i))
                {
                    SkipLine(processedCode, tokens, tokens[i].LineNumber, ref i);
                    continue;
                }

                // Lowercasing matches the dictionary keys built in the public entry points.
                if (variables.TryGetValue(tokens[i].Value.ToLower(), out var variable))
                {
                    if (IsNextTokenEqualTo(tokens, i, InvocationBeginToken))
                        continue; // Es una invocación a función

                    if (IsNextTokenEqualTo(tokens, i, ArrayRangeStart))
                    {
                        // array[index]
                        var indexExpr = ParseArrayElementIndex(tokens, i);

                        // The tokens between the name and "]" are still visited by this loop, so a
                        // variable used as the index gets its own scalar tag as well.
                        tagsToPutLater[indexExpr.PreviousTokenIndex] = TagFunctionArrayExpression(
                            indexExpr.Value,
                            variables,
                            variable,
                            arrayElementsInvocations
                        );

                        continue;
                    }

                    // A name after a dot is taken as a member of another instance and left
                    // untagged.
                    if (IsPreviousTokenEqualTo(tokens, i, DotToken))
                        continue; // fb.variable

                    // For example, an Int variable "count" becomes
                    // "count<UdintVariable>attr</UdintVariable>", with attr being its unique
                    // attribute.
                    processedCode.Append(TagVariable(variable.UniqueAttribute, variable.Type));

                    continue;
                }

                // Reached only when the token is not a known variable name, so a variable with the
                // same name as the function takes precedence.
                if (IsFunctionNameInvocation(tokens[i]))
                {
                    if (isFirstFunctionInvocation)
                    {
                        isFirstFunctionInvocation = false;
                        continue;
                    }

                    // No se tagea Func(1, 2), solo en Func[idx]
                    if (IsNextTokenEqualTo(tokens, i, ArrayRangeStart))
                    {
                        var indexExpr = ParseArrayElementIndex(tokens, i);

                        tagsToPutLater[indexExpr.PreviousTokenIndex] = TagFunctionArrayExpression(
                            indexExpr.Value,
                            variables,
                            functionOutput,
                            arrayElementsInvocations
                        );

                        continue;
                    }

                    // Any later occurrence not followed by "[" reaches this line and gets the
                    // scalar output tag.
                    processedCode.Append(TagVariable(functionOutput.UniqueAttribute, functionOutput.Type));
                }
            }

            return processedCode.ToString();

            // Case-insensitive, like the variable lookup.
            bool IsFunctionNameInvocation(Token token)
                => AreEqual(token.Value, functionOutput.Name);
        }

        /// <summary>
        /// Same single pass as ProcessFunction, with nested instance names checked ahead of plain
        /// variables; members are resolved both in dotted access and in named call arguments.
        /// </summary>
        private static string ProcessFunctionBlock(
            IReadOnlyList<Token> tokens,
            IReadOnlyDictionary<string, SimulatedFbVariableData> variables,
            IReadOnlyDictionary<string, IReadOnlyList<SimulatedFbVariableData>> nestedFbVariables,
            List<ArrayElementTagData> arrayElementsInvocations)
        {
            var tagsToPutLater = new Dictionary<int, string>();
            var processedCode  = new StringBuilder();

            for (var i = 0; i < tokens.Count; i++)
            {
                processedCode.Append(tokens[i].Value);

                if (tagsToPutLater.Count > 0 && tagsToPutLater.TryGetValue(i, out var tag))
                {
                    processedCode.Append(tag);
                    tagsToPutLater.Remove(i);

                    continue;
                }

                if (IsMultilineCommentSection(tokens, i))
                {
                    SkipMultilineCommentSection(processedCode, tokens, ref i);
                    continue;
                }

                if (IsCommentSection(tokens, i))
                {
                    SkipLine(processedCode, tokens, tokens[i].LineNumber, ref i);
                    continue;
                }

                // A nested instance name followed by neither "." nor "(" is copied untagged, even
                // when the same name is also a plain variable.
                if (nestedFbVariables.TryGetValue(tokens[i].Value.ToLower(), out var nestedVariables))
                {
                    if (IsNextTokenEqualTo(tokens, i, DotToken))
                    {
                        // This inner scan consumes tokens itself, appending each one, and does not
                        // skip spaces, so "inst . x" stops at the first space.
                        for (i++; i < tokens.Count; i++)
                        {
                            processedCode.Append(tokens[i].Value);

                            // Takes the first case-insensitive name match among the instance's
                            // members.
                            var nestedVariable = nestedVariables.FirstOrDefault(item => AreEqual(item.Name, tokens[i].Value));
                            if (nestedVariable != null)
                            {
                                if (IsNextTokenEqualTo(tokens, i, ArrayRangeStart))
                                {
                                    var indexExpr = ParseArrayElementIndex(tokens, i);

                                    // Example: "inst.arr[2]" schedules the element tag after the
                                    // "]" and ends the scan at "arr".
                                    tagsToPutLater[indexExpr.PreviousTokenIndex] = TagFbArrayExpression(
                                        indexExpr.Value,
                                        nestedVariable,
                                        variables,
                                        nestedFbVariables,
                                        arrayElementsInvocations
                                    );

                                    break;
                                }

                                processedCode.Append(TagVariable(nestedVariable.UniqueAttribute, nestedVariable.Type));
                                break;
                            }

                            // A member that is not tracked ends the scan at its own name.
                            if (!AreEqual(tokens[i].Value, DotToken))
                                break;
                        }

                        // i rests on the last consumed token, so the outer increment resumes after
                        // it; if the scan ran off the end, the outer loop ends too.
                        continue; // fb.nestedFb.variable
                    }

                    if (IsNextTokenEqualTo(tokens, i, InvocationBeginToken))
                    {
                        // Enumerating the iterator writes array tags into tagsToPutLater directly,
                        // while scalar member tags come back here keyed by the member token's
                        // index.
                        var nestedVariableReplacements = ParseNestedVariablesInsideFbInvocation(tokens, variables, nestedFbVariables, arrayElementsInvocations, tagsToPutLater, i);
                        foreach (var replacement in nestedVariableReplacements)
                            tagsToPutLater[replacement.PreviousTokenIndex] = replacement.Value;

                        // The argument tokens are then revisited by the outer loop, so pending
                        // member tags fire there, and right-hand values that are plain variables
                        // are tagged by the branch below.
                        continue; // fb(var1 := value1, fb.var2 := value2 [...])
                    }
                }
                else if (variables.TryGetValue(tokens[i].Value.ToLower(), out var variable))
                {
                    if (IsNextTokenEqualTo(tokens, i, InvocationBeginToken))
                        continue; // Es una invocación a función

                    if (IsNextTokenEqualTo(tokens, i, ArrayRangeStart))
                    {
                        // array[index]
                        var indexExpr = ParseArrayElementIndex(tokens, i);

                        tagsToPutLater[indexExpr.PreviousTokenIndex] = TagFbArrayExpression(
                            indexExpr.Value,
                            variable,
                            variables,
                            nestedFbVariables,
                            arrayElementsInvocations
                        );

                        continue;
                    }

                    if (IsPreviousTokenEqualTo(tokens, i, DotToken))
                        continue; // fb.variable

                    processedCode.Append(TagVariable(variable.UniqueAttribute, variable.Type));
                }
            }

            return processedCode.ToString();
        }

        private static IEnumerable<Token> TokenizeCode(string sourceCode)
        {
            var tokens = new List<Token>();

            var lines = sourceCode.Split(new[] { LineSplitter }, StringSplitOptions.None);
            for (var i = 0; i < lines.Length; ++i)
            {
                tokens.AddRange(TokenizeLine(lines[i], i));
                // No break token follows the last line, so text ending in CRLF yields an empty
                // final line that adds no tokens.
                if (i < lines.Length - 1)
                    tokens.Add(new Token(LineSplitter, i));
            }

            return tokens;
        }

        private static IEnumerable<Token> TokenizeLine(string line, int lineNumber)
        {
            // Each match is either a run of word characters or exactly one other character, so
            // "a:=b1" becomes "a", ":", "=", "b1" and every space is its own token.
            const string TokenSplitterRegex = @"(\w+|\W)";

            var tokenSplitter = new Regex(TokenSplitterRegex);
            foreach (Match match in tokenSplitter.Matches(line))
                yield return new Token(match.Value, lineNumber);
        }

        /// <summary>
        /// The two slashes must be adjacent tokens; "/ /" is not treated as a comment.
        /// </summary>
        private static bool IsCommentSection(IReadOnlyList<Token> tokens, int index)
        {
            return AreEqual(tokens[index].Value, CommentSectionStart) // '/' token
                   && index != tokens.Count - 1 // Not last token
                   && AreEqual(tokens[index + 1].Value, CommentSectionStart); // '//' tokens
        }

        /// <summary>
        /// The CRLF token carries the number of the line it ends, so it is copied with the comment;
        /// stepping back one leaves the caller's increment on the next line's first token.
        /// </summary>
        private static void SkipLine(StringBuilder processedCode, IReadOnlyList<Token> tokens, int lineNumber, ref int index)
        {
            for (++index; index < tokens.Count; ++index)
            {
                if (tokens[index].LineNumber != lineNumber)
                {
                    --index;
                    break;
                }

                processedCode.Append(tokens[index].Value);
            }
        }

        /// <summary>
        /// Bounds check: with 5 tokens, index 4 returns false because 4 &gt; 5 - 2, so index + 1 is
        /// never read past the end.
        /// </summary>
        private static bool IsMultilineCommentSection(IReadOnlyList<Token> tokens, int index)
        {
            if (index > tokens.Count - MultilineCommentBeginTokens.Length)
                return false;

            for (var i = 0; i < MultilineCommentBeginTokens.Length; i++)
            {
                if (!AreEqual(tokens[index].Value, MultilineCommentBeginTokens[i]))
                    return false;

                index++;
            }

            return true;
        }

        /// <summary>
        /// Enters with index on "(" already appended by the caller, and copies the "*". The closing
        /// search starts at the following token, so "(*)" does not close on its own star. The first
        /// "*)" ends the comment without tracking nesting, an unclosed comment is copied to the
        /// end, and index is left on ")" for the caller's increment.
        /// </summary>
        private static void SkipMultilineCommentSection(StringBuilder processedCode, IReadOnlyList<Token> tokens, ref int index)
        {
            for (var i = 0; i < MultilineCommentBeginTokens.Length - 1; i++)
            {
                index++;
                processedCode.Append(tokens[index].Value);
            }

            for (index++; index < tokens.Count; index++)
            {
                processedCode.Append(tokens[index].Value);
                if (IsEndOfMultilineCommentSection(tokens, index))
                {
                    for (var i = 0; i < MultilineCommentEndTokens.Length - 1; i++)
                    {
                        index++;
                        processedCode.Append(tokens[index].Value);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Same bounds rule as the opening check, so index + 1 is always valid when compared.
        /// </summary>
        private static bool IsEndOfMultilineCommentSection(IReadOnlyList<Token> tokens, int index)
        {
            if (index > tokens.Count - MultilineCommentEndTokens.Length)
                return false;

            for (var i = 0; i < MultilineCommentEndTokens.Length; i++)
            {
                if (!AreEqual(tokens[index].Value, MultilineCommentEndTokens[i]))
                    return false;

                index++;
            }

            return true;
        }

        /// <summary>
        /// Ordinal-free, case-insensitive comparison under the invariant culture, which makes
        /// keywords and names match regardless of case.
        /// </summary>
        private static bool AreEqual(string original, string compared)
        {
            return original.Equals(compared, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Walks backwards over single-space and CRLF tokens and compares only the first other
        /// token it meets.
        /// </summary>
        private static bool IsPreviousTokenEqualTo(IReadOnlyList<Token> tokens, int index, string tokenToCompare)
        {
            for (--index; index > 0; --index)
            {
                if (AreEqual(EmptySpace, tokens[index].Value) ||
                    AreEqual(LineSplitter, tokens[index].Value))
                    continue;

                if (AreEqual(tokenToCompare, tokens[index].Value))
                    return true;

                break;
            }

            return false;
        }

        /// <summary>
        /// Skips only single-space and CRLF tokens, so a tab between a name and "(" makes this
        /// return false.
        /// </summary>
        private static bool IsNextTokenEqualTo(IReadOnlyList<Token> tokens, int index, string tokenToCompare)
        {
            var tokensAreEqual = false;

            for (++index; index < tokens.Count; index++)
            {
                if (AreEqual(EmptySpace, tokens[index].Value) ||
                    AreEqual(LineSplitter, tokens[index].Value))
                    continue;

                if (AreEqual(tokenToCompare, tokens[index].Value))
                    tokensAreEqual = true;

                break;
            }

            return tokensAreEqual;
        }

        /// <summary>
        /// Collects the text between the first "[" after index and its matching "]", and returns it
        /// with the index of that closing bracket. Example: "arr[ a[2] ]" gives "a[2]" and the
        /// position of the last "]". When no "]" closes it, the position is tokens.Count, which no
        /// loop index reaches, so the tag is never written.
        /// </summary>
        private static Expression ParseArrayElementIndex(IReadOnlyList<Token> tokens, int index)
        {
            var indexBuilder = new StringBuilder();
            var openedArraysCount = 0;

            for (++index; index < tokens.Count; index++)
            {
                var token = tokens[index].Value;
                if (AreEqual(EmptySpace, token) ||
                    AreEqual(LineSplitter, token))
                    continue;

                if (AreEqual(ArrayRangeEnd, token))
                {
                    --openedArraysCount;

                    // Inner brackets are kept in the text but the outermost pair is not, because
                    // the first "[" arrives while the count is still zero.
                    if (openedArraysCount <= 0)
                        break;

                    indexBuilder.Append(token);

                    continue;
                }

                if (AreEqual(ArrayRangeStart, token))
                {
                    if (openedArraysCount > 0)
                        indexBuilder.Append(token);

                    openedArraysCount++;

                    continue;
                }

                indexBuilder.Append(token);
            }

            // Spaces and line breaks are dropped and the text is lowercased, so it can serve
            // directly as a dictionary key.
            return new Expression(indexBuilder.ToString().ToLower(), index);
        }

        /// <summary>
        /// Scans a call such as "inst(a := x, b := y)" and tags only member names on the left of
        /// ":=", so "a" and "b" are tagged but the input values are not.
        /// </summary>
        private static IEnumerable<Expression> ParseNestedVariablesInsideFbInvocation(
            IReadOnlyList<Token> tokens,
            IReadOnlyDictionary<string, SimulatedFbVariableData> variables,
            IReadOnlyDictionary<string, IReadOnlyList<SimulatedFbVariableData>> nestedFbVariables,
            List<ArrayElementTagData> arrayElementsInvocations,
            Dictionary<int, string> tagsToPutLater,
            int currentIndex)
        {
            // Only calls on known nested instances are scanned; anything else yields nothing.
            if (!nestedFbVariables.TryGetValue(tokens[currentIndex].Value.ToLower(), out var nestedVariables))
                yield break;

            var invocationDepth = 0;
            var isLeftAssignationPart = true;

            for (var i = currentIndex + 1; i < tokens.Count; ++i)
            {
                // IsNextTokenEqualTo skips spaces, so ": =" also counts; the "=" that follows is
                // then passed over as right-hand text.
                if (AreEqual(AssignationTokenFirstPart, tokens[i].Value) && IsNextTokenEqualTo(tokens, i, AssignationTokenSecondPart))
                {
                    isLeftAssignationPart = false;
                    continue;
                }

                // Only top-level commas start a new argument; in "inst(a := f(x, y), b := 1)" the
                // comma inside f sits at depth 2 and is ignored.
                if (AreEqual(InvocationArgumentsSplitter, tokens[i].Value) && invocationDepth == 1)
                {
                    isLeftAssignationPart = true;
                    continue;
                }

                if (AreEqual(InvocationBeginToken, tokens[i].Value))
                {
                    invocationDepth++;
                    continue;
                }

                // The ")" that brings depth back to zero closes the call and ends the scan.
                if (AreEqual(InvocationEndToken, tokens[i].Value))
                {
                    invocationDepth--;
                    if (invocationDepth == 0)
                        break;

                    continue;
                }

                if (!isLeftAssignationPart)
                    continue; // fb(var := value, var2 := value2 [...]) no tagear valores ya que son usados como inputs

                // Left-hand tokens that are not members of this instance, including spaces, are
                // skipped.
                var nestedVariable = nestedVariables.FirstOrDefault(item => AreEqual(item.Name, tokens[i].Value));
                if (nestedVariable == null)
                    continue;

                if (IsNextTokenEqualTo(tokens, i, ArrayRangeStart))
                {
                    // array[index]
                    var indexExpr = ParseArrayElementIndex(tokens, i);

                    tagsToPutLater[indexExpr.PreviousTokenIndex] = TagFbArrayExpression(
                        indexExpr.Value,
                        nestedVariable,
                        variables,
                        nestedFbVariables,
                        arrayElementsInvocations
                        );

                    continue;
                }

                // Returned with the member token's index, so the caller places the tag right after
                // the member name.
                yield return new Expression(TagVariable(nestedVariable.UniqueAttribute, nestedVariable.Type), i);
            } // for
        }

        // ReSharper disable once MethodTooLong
        private static string TagFunctionArrayExpression(
            string elementIndex,
            IReadOnlyDictionary<string, SimulatedFunctionVariableData> variables,
            SimulatedFunctionVariableData variable,
            List<ArrayElementTagData> arrayElementsInvocations)
        {
            // Starts as the raw index text and is overwritten with the index variable's unique
            // attribute when the index is a variable.
            var indexerUniqueAttribute = elementIndex;

            bool IsUsingIntIndex()
            {
                return int.TryParse(elementIndex, out _);
            }

            bool IsUsingAnotherVariableIndex()
            {
                // The assignment runs only after both earlier tests pass; a null attribute stores
                // null but returns false, so the whole-array fallback is used and the null is
                // never emitted.
                if (variables.TryGetValue(elementIndex.ToLower(), out var indexVariable)
                    && !(indexVariable.Type is ArrayType) //No es un array
                    && (indexerUniqueAttribute = indexVariable.UniqueAttribute) != null)
                    return true;

                return false;
            }

            // The integer test comes first, so a literal keeps its text. For example, "arr[3]"
            // becomes an element tag "attr[3]" and is recorded, while "arr[i+1]" gets only the
            // whole-array tag and nothing is recorded.
            if (!IsUsingIntIndex() &&
                !IsUsingAnotherVariableIndex())
                return TagVariable(variable.UniqueAttribute, variable.Type);

            return TagArrayElement(variable.UniqueAttribute, indexerUniqueAttribute, variable.Type, arrayElementsInvocations);
        }

        /// <summary>
        /// Same decision as the function variant, with a third accepted index form: a member of a
        /// nested instance written as "inst.member".
        /// </summary>
        private static string TagFbArrayExpression(
            string elementIndex,
            SimulatedFbVariableData arrayVariable,
            IReadOnlyDictionary<string, SimulatedFbVariableData> variables,
            IReadOnlyDictionary<string, IReadOnlyList<SimulatedFbVariableData>> nestedFbVariables,
            List<ArrayElementTagData> arrayElementsInvocations)
        {
            var indexerUniqueAttribute = elementIndex;

            bool IsUsingIntIndex()
            {
                return int.TryParse(elementIndex, out _);
            }

            bool IsUsingAnotherVariableIndex()
            {
                // No lowercasing here because ParseArrayElementIndex already lowercased the index
                // text.
                if (variables.TryGetValue(elementIndex, out var variable) // El elemento existe
                    && !(variable.Type is ArrayType) // No es un array
                    && (indexerUniqueAttribute = variable.UniqueAttribute) != null)
                    return true;

                return false;
            }

            bool IsUsingAnotherFbNestedVariableIndex()
            {
                // Example: "t1.count" splits into two parts and is checked, while "a.b.c" has
                // three parts and is rejected.
                var invocationWithFb = elementIndex.Split(new[] { DotToken }, StringSplitOptions.None);
                if (invocationWithFb.Length != 2) // Curso fb.variable = Si se usa un punto de mas significa que es otro fb dentro de este
                    return false;

                var fbName = invocationWithFb[0].ToLower(); // No nos importa la instancia del fb, ya que no puede haber dos invocaciones al mismo tiempo
                var fbVariableName = invocationWithFb[1];
                var isNestedFbVariable = nestedFbVariables.TryGetValue(fbName, out var variableItems) &&
                                         variableItems.Any(item => AreEqual(fbVariableName, item.Name));

                // Uses the first member whose name matches case-insensitively, the same item the
                // Any check found.
                if (isNestedFbVariable)
                    indexerUniqueAttribute = variableItems.First(item => AreEqual(fbVariableName, item.Name)).UniqueAttribute;

                return isNestedFbVariable;
            }

            // Array[idx]
            if (!IsUsingIntIndex()
                && !IsUsingAnotherVariableIndex()
                && !IsUsingAnotherFbNestedVariableIndex())
                return TagVariable(arrayVariable.UniqueAttribute, arrayVariable.Type);

            return TagArrayElement(arrayVariable.UniqueAttribute, indexerUniqueAttribute, arrayVariable.Type, arrayElementsInvocations);
        }

        /// <summary>
        /// Int maps to the Udint tag family, and arrays map to the array-variable tags by element
        /// type; any other type throws NotSupportedException.
        /// </summary>
        private static string TagVariable(string variableUniqueAttribute, StType type)
        {
            return type switch
            {
                _ when type == StType.Int => $"<UdintVariable>{variableUniqueAttribute}</UdintVariable>",
                _ when type == StType.Bool => $"<BooleanVariable>{variableUniqueAttribute}</BooleanVariable>",
                _ when type == StType.Real => $"<RealVariable>{variableUniqueAttribute}</RealVariable>",
                _ when type == StType.Time => $"<TimeVariable>{variableUniqueAttribute}</TimeVariable>",
                _ when type == StType.DateTimeSince2000 => $"<DateTimeVariable>{variableUniqueAttribute}</DateTimeVariable>",
                ArrayType arrayType => TagArrayVariable(arrayType.ElementType),
                _ => throw new NotSupportedException(),
            };

            // Element types AnyNumber and Int both use the Udint array tag.
            string TagArrayVariable(StType elementType)
            {
                return elementType switch
                {
                    _ when elementType == StType.AnyNumber => $"<UdintArrayVariable>{variableUniqueAttribute}</UdintArrayVariable>",
                    _ when elementType == StType.Int => $"<UdintArrayVariable>{variableUniqueAttribute}</UdintArrayVariable>",
                    _ when elementType == StType.Bool => $"<BooleanArrayVariable>{variableUniqueAttribute}</BooleanArrayVariable>",
                    _ when elementType == StType.Real => $"<RealArrayVariable>{variableUniqueAttribute}</RealArrayVariable>",
                    _ when elementType == StType.Time => $"<TimeArrayVariable>{variableUniqueAttribute}</TimeArrayVariable>",
                    _ when elementType == StType.DateTimeSince2000 => $"<DateTimeArrayVariable>{variableUniqueAttribute}</DateTimeArrayVariable>",
                    _ => throw new NotSupportedException(),
                };
            }
        }

        /// <summary>
        /// The value must be an array type or InvalidOperationException is thrown. Each call
        /// records the attribute and index pair in arrayElementsInvocations and then returns an
        /// element tag such as "attr[3]" wrapped in the tag for its element type.
        /// </summary>
        private static string TagArrayElement(
            string variableUniqueAttribute,
            string elementIndex,
            StType type,
            List<ArrayElementTagData> arrayElementsInvocations)
        {
            if (type is not ArrayType arrayType)
                throw new InvalidOperationException();

            arrayElementsInvocations.Add(new ArrayElementTagData(variableUniqueAttribute, elementIndex));

            return arrayType.ElementType switch
            {
                _ when arrayType.ElementType == StType.AnyNumber => $"<UdintArrayElement>{variableUniqueAttribute}[{elementIndex}]</UdintArrayElement>",
                _ when arrayType.ElementType == StType.Int => $"<UdintArrayElement>{variableUniqueAttribute}[{elementIndex}]</UdintArrayElement>",
                _ when arrayType.ElementType == StType.Bool => $"<BooleanArrayElement>{variableUniqueAttribute}[{elementIndex}]</BooleanArrayElement>",
                _ when arrayType.ElementType == StType.Real => $"<RealArrayElement>{variableUniqueAttribute}[{elementIndex}]</RealArrayElement>",
                _ when arrayType.ElementType == StType.Time => $"<TimeArrayElement>{variableUniqueAttribute}[{elementIndex}]</TimeArrayElement>",
                _ when arrayType.ElementType == StType.DateTimeSince2000 => $"<DateTimeArrayElement>{variableUniqueAttribute}[{elementIndex}]</DateTimeArrayElement",
                _ => throw new NotSupportedException(),
            };
        }

        /// <summary>
        /// LineNumber is the zero-based position of the line in the CRLF split; a CRLF token
        /// carries the number of the line it ends.
        /// </summary>
        private readonly struct Token
        {
            public int LineNumber { get; }
            public string Value { get; }

            public Token(string value, int line)
            {
                Value = value;
                LineNumber = line;
            }

            public override string ToString()
            {
                return $"[{LineNumber}] '{Value}'";
            }
        }

        /// <summary>
        /// Pairs a text value with the token index after which it is used: the closing "]" for
        /// array indexes, or the member name token for scalar member tags.
        /// </summary>
        private readonly struct Expression
        {
            public int PreviousTokenIndex { get; }
            public string Value { get; }

            public Expression(string value, int previousTokenIndex)
            {
                PreviousTokenIndex = previousTokenIndex;
                Value = value;
            }
        }
    }
}
