// Stand-in for the ST language library: the kinds of snippets and the selection a snippet leaves.
namespace Jalmenex.STLanguage.SourceModel.Snippets;

/// <summary>
/// The kind of a snippet, which picks its image. The St... members are the kinds; the other names are aliases
/// of them by meaning (e.g. <see cref="Function"/> is <see cref="StFunction"/>, an FB input is
/// <see cref="StFbInput"/> whichever provider names it).
/// </summary>
public enum SnippetType
{
    None = 0,
    StFunction,
    StFunctionBlock,
    StFbInput,
    StFbOutput,
    StVariable,
    StVariableInput,
    StType,
    StKeyword,
    StStatement,
    StDocumentation,
    StConstant,

    Function = StFunction,
    FunctionBlock = StFunctionBlock,
    FunctionBlockInput = StFbInput,
    InputVariable = StFbInput,
    FunctionBlockOutput = StFbOutput,
    OutputVariable = StFbOutput,
    Local = StVariable,
    Input = StVariableInput,
    InOut = StVariableInput,
    Reference = StType,
    ControlStatement = StStatement,
    DocumentationTag = StDocumentation,
    Constant = StConstant,
    SystemConstant = StConstant,
}

/// <summary>
/// Where the selection goes after a snippet is inserted: <see cref="Start"/> is the 1-based column from the
/// insertion start (k+1 puts the caret after the first k characters), <see cref="Length"/> the number of
/// columns selected, <see cref="Row"/> the line offset from the insertion line.
/// </summary>
public readonly struct SelectionRange
{
    public SelectionRange(int start, int length = 0, int row = 0)
    {
        Start = start;
        Length = length;
        Row = row;
    }

    public int Start { get; }

    public int Length { get; }

    public int Row { get; }

    public void Deconstruct(out int start, out int length, out int row)
    {
        start = Start;
        length = Length;
        row = Row;
    }
}
