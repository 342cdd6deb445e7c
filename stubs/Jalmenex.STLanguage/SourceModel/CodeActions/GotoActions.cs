// Stand-in for the ST language library: the go-to-definition and go-to-usage actions.
using Jalmenex.STLanguage.Application;

namespace Jalmenex.STLanguage.SourceModel.CodeActions;

/// <summary>Go to a place in a source file. Line and column are 1-based.</summary>
public abstract class GotoAction : CodeAction
{
    protected GotoAction(int line, int column, int length, string sourceFile)
    {
        Line = line;
        Column = column;
        Length = length;
        SourceFile = sourceFile;
    }

    public int Line { get; }

    public int Column { get; }

    public int Length { get; }

    /// <summary>The id of the source file the place is in.</summary>
    public string SourceFile { get; }
}

/// <summary>Go to where the element under the caret is declared.</summary>
public sealed class GotoDefinitionAction(int line, int column, int length, string sourceFile)
    : GotoAction(line, column, length, sourceFile);

/// <summary>Go to one usage of the element under the caret.</summary>
public sealed class GotoUsageAction(int line, int column, int length, string sourceFile)
    : GotoAction(line, column, length, sourceFile);
