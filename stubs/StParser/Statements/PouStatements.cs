// Stand-in for the ST parser library: the program organisation units, FUNCTION and FUNCTION_BLOCK.
namespace StParser.Statements;

/// <summary>Base of all statements.</summary>
public abstract class Statement : SyntaxNodeBase
{
}

/// <summary>
/// A FUNCTION or FUNCTION_BLOCK with its documentation lines, declaration sections and body.
/// The span runs from the header keyword to the END_ keyword (or the last token read).
/// </summary>
public abstract class PouStatement : Statement
{
    internal PouStatement()
    {
    }

    /// <summary>The name after the header keyword; empty when it is missing.</summary>
    public string Name { get; internal set; } = string.Empty;

    /// <summary>The place of <see cref="Name"/>, or of the header keyword when the name is missing.</summary>
    public TextSpan NameSpan { get; internal set; }

    /// <summary>The place of the FUNCTION or FUNCTION_BLOCK keyword.</summary>
    public TextSpan KeywordSpan { get; internal set; }

    public bool HasName => Name.Length > 0;

    /// <summary>The <c>///</c> lines that document the unit (those above the header and above the first section).</summary>
    public IReadOnlyList<DocumentationLineStatement> Documentation { get; internal set; } = Array.Empty<DocumentationLineStatement>();

    public IReadOnlyList<VariableStatement> VariableSections { get; internal set; } = Array.Empty<VariableStatement>();

    /// <summary>The statements between the declaration sections and the END_ keyword.</summary>
    public IReadOnlyList<Statement> Body { get; internal set; } = Array.Empty<Statement>();

    /// <summary>Offset of the first token after the declaration sections: where the statements start.</summary>
    public int BodyStart { get; internal set; }

    /// <summary>Every declaration of every section, in text order.</summary>
    public IEnumerable<DeclarationStatement> Declarations => VariableSections.SelectMany(section => section.Declarations);

    public override IEnumerable<ISyntaxNode> Children =>
        Documentation.Cast<ISyntaxNode>().Concat(VariableSections).Concat(Body);
}

/// <summary>FUNCTION name : type ... END_FUNCTION.</summary>
public sealed class FunctionStatement : PouStatement
{
    /// <summary>The declared return type, or null when it is missing or cannot be read.</summary>
    public TypeSyntax? ReturnType { get; internal set; }
}

/// <summary>FUNCTION_BLOCK name ... END_FUNCTION_BLOCK.</summary>
public sealed class FunctionBlockStatement : PouStatement
{
}
