/*
 * Base for completion providers that offers shared helpers for building snippet popups: an icon
 * for each snippet type, and tooltip text for functions and function blocks. The argument text
 * lists VAR_INPUT lines, then VAR_OUTPUT lines, padded so the variable types and descriptions line
 * up, and the function block text puts a header line and a blank line above it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.CodeCompletion;
using Jalmenex.STEditor.ApplicationLayer;
using Jalmenex.STEditor.WpfExtensions;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Domain.SyntaxTree;
using Jalmenex.STLanguage.SourceModel.Snippets;
using Jalmenex.STLanguage.SyntaxTree;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Snippets;

public abstract class BaseSnippetsProvider : ISnippetsProvider
{
    public abstract IEnumerable<ICompletionData> GetSnippets(SyntaxNode nodeUnderCaret, ICompilationUnit unit);

    /// <summary>
    /// Fixed extra padding after the type, added to the longest-name difference when aligning
    /// columns.
    /// </summary>
    private const int MinVariableTypeTextLength = 5;

    /// <summary>
    /// Объем описания переменных, необходимых для описания функции / функционального блока.
    /// </summary>
    /// <param name="inputVariables">Входные переменные.</param>
    /// <param name="outputVariables">Выходные переменные.</param>
    protected string CreateArgsDescription(IEnumerable<IVariable> inputVariables, IEnumerable<IVariable> outputVariables)
    {
        var inputVariablesLocal = inputVariables.ToList();
        var outputVariablesLocal = outputVariables.ToList();

        // With no inputs the result is empty even when outputs exist; this check also keeps Max
        // and Aggregate below from running on empty sequences.
        if (!inputVariablesLocal.Any())
        {
            return string.Empty;
        }

        // Longest name across both lists, so input and output lines share one alignment.
        var maxVariableNameLength = outputVariablesLocal.Concat(inputVariablesLocal).Select(item => item.Name.Length).Max();

        // Each line is the section keyword left-aligned in 11 characters, the name, a colon, the
        // type padded to 5 plus the longest name minus this name's length, then the description.
        // With names A and Count, A's type INT is padded to 9 and Count's to 5, so name plus type
        // take 10 characters for both. Lines are joined with newlines.
        string Aggregate(IEnumerable<IVariable> variables, string variableType) => variables
            .Select(variable =>
                $"{variableType,-11}{variable.Name}: {variable.Type.ToString().PadRight(MinVariableTypeTextLength + maxVariableNameLength - variable.Name.Length)}{CreateDescription(variable.Description)}")
            .Aggregate((p, c) => p + System.Environment.NewLine + c);

        var result = Aggregate(inputVariablesLocal, "VAR_INPUT");

        if (!outputVariablesLocal.Any())
        {
            return result;
        }

        result += System.Environment.NewLine + Aggregate(outputVariablesLocal, "VAR_OUTPUT");
        
        return result;
    }

    /// <summary>
    /// None gives no image; a value missing from the switch throws NotImplementedException.
    /// </summary>
    protected static ImageSource? SelectImageFromType(SnippetType type)
    {
        return type switch
        {
            SnippetType.None => null,
            SnippetType.StFunction => DrawingBitmapToImageSourceConverter(Properties.Resources.SnippetFunction),
            SnippetType.StFunctionBlock => DrawingBitmapToImageSourceConverter(Properties.Resources.SnippetFunctionBlock),
            SnippetType.StFbInput => DrawingBitmapToImageSourceConverter(Properties.Resources.SnippetFbInput),
            SnippetType.StFbOutput => DrawingBitmapToImageSourceConverter(Properties.Resources.SnippetFbOut),
            SnippetType.StVariable => DrawingBitmapToImageSourceConverter(Properties.Resources.SnippetVariable),
            SnippetType.StVariableInput => DrawingBitmapToImageSourceConverter(Properties.Resources.SnippetVariableInput),
            SnippetType.StType => DrawingBitmapToImageSourceConverter(Properties.Resources.SnippetType),
            SnippetType.StKeyword => DrawingBitmapToImageSourceConverter(Properties.Resources.SnippetKeyword),
            SnippetType.StStatement => DrawingBitmapToImageSourceConverter(Properties.Resources.SnippetStatement),
            SnippetType.StDocumentation => DrawingBitmapToImageSourceConverter(Properties.Resources.SnippetDocumentation),
            SnippetType.StConstant =>DrawingBitmapToImageSourceConverter( Properties.Resources.SnippetConstant),
            _ => throw new System.NotImplementedException(),
        };

        static ImageSource DrawingBitmapToImageSourceConverter(object image) => (ImageSource)BitmapToImageSourceConverter.Instance.Convert(image, null, null, null);
    }

    /// <summary>
    /// Объем описания функционального блока.
    /// </summary>
    /// <param name="fb">Функциональный блок.</param>
    /// <returns> Возвращает строку подсказки. </returns>
    protected string CreateFbDescription(FunctionBlockTemplate fb)
    {
        var argumentsDescription =
            CreateArgsDescription(fb.InputVariables, fb.OutputVariables);

        var fbDescription = CreateDescription(fb.Documentation.Description);

        // Header with the block name and its description, a blank line, then the argument lines.
        return
            $"FUNCTION_BLOCK {fb.Name}{fbDescription}{System.Environment.NewLine}{System.Environment.NewLine}{argumentsDescription}";
    }

    protected static string CreateDescription(string description)
    {
        // A non-empty description becomes a trailing documentation comment after one space; an
        // empty one adds nothing.
        return description.Equals(string.Empty) ? string.Empty : " /// " + description;
    }
}
