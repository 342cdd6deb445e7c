// Stand-in for the ST language library: the go-to-definition and go-to-usage actions.
using Jalmenex.STLanguage.Application;

namespace Jalmenex.STLanguage.SourceModel.CodeActions;

/// <summary>Go to where the element under the caret is declared. Line and column are 1-based.</summary>
public sealed class GotoDefinitionAction : CodeAction
{
    public GotoDefinitionAction(int line, int column, int length, string sourceFile)
    {
        Line = line;
        Column = column;
        Length = length;
        SourceFile = sourceFile;
    }

    public int Line { get; }

    public int Column { get; }

    public int Length { get; }

    /// <summary>The source file id holding the declaration.</summary>
    public string SourceFile { get; }
}

/// <summary>Go to one usage of the element under the caret. Line and column are 1-based.</summary>
public sealed class GotoUsageAction : CodeAction
{
    public GotoUsageAction(int line, int column, int length, string sourceFile)
    {
        Line = line;
        Column = column;
        Length = length;
        SourceFile = sourceFile;
    }

    public int Line { get; }

    public int Column { get; }

    public int Length { get; }

    public string SourceFile { get; }
}
