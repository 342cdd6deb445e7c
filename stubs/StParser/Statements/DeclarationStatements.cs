// Stand-in for the ST parser library: declaration sections, declarations and the written types.
using StParser.Expressions;
using StParser.Types;

namespace StParser.Statements;

/// <summary>The kind of a declaration section; <see cref="None"/> is a plain VAR section.</summary>
public enum DeclarationType
{
    None,
    Input,
    Output,
    InOut,
}

/// <summary>One declaration section: VAR / VAR_INPUT / VAR_OUTPUT / VAR_IN_OUT ... END_VAR.</summary>
public sealed class VariableStatement : Statement
{
    public DeclarationType Type { get; internal set; }

    public IReadOnlyList<DeclarationStatement> Declarations { get; internal set; } = Array.Empty<DeclarationStatement>();

    /// <summary><c>///</c> lines in the section that document no declaration (nothing follows them in the section).</summary>
    public IReadOnlyList<DocumentationLineStatement> LooseDocumentation { get; internal set; } = Array.Empty<DocumentationLineStatement>();

    public override IEnumerable<ISyntaxNode> Children =>
        Declarations.Cast<ISyntaxNode>().Concat(LooseDocumentation).OrderBy(node => node.Offset);
}

/// <summary>One declaration, <c>name : type [:= value];</c>, with the <c>///</c> lines that document it.</summary>
public sealed class DeclarationStatement : Statement
{
    public string Name { get; internal set; } = string.Empty;

    public TextSpan NameSpan { get; internal set; }

    /// <summary>The written type, or null when it is missing.</summary>
    public TypeSyntax? TypeSyntax { get; internal set; }

    /// <summary>The type: elementary, <see cref="ArrayType"/>, or <see cref="FunctionBlockType"/> for any other name.</summary>
    public StType? Type => TypeSyntax?.Type;

    /// <summary>The section the declaration is in.</summary>
    public DeclarationType Section { get; internal set; }

    /// <summary>The initial value after :=, or null.</summary>
    public Expression? InitialValue { get; internal set; }

    /// <summary>The line of the declaration's last token.</summary>
    internal int EndLine { get; set; }

    /// <summary>The documentation lines above the declaration and the one after it on its line.</summary>
    public IReadOnlyList<DocumentationLineStatement> Documentation { get; internal set; } = Array.Empty<DocumentationLineStatement>();

    public override IEnumerable<ISyntaxNode> Children =>
        Documentation.Cast<ISyntaxNode>()
            .Concat(InitialValue is null ? Array.Empty<ISyntaxNode>() : new ISyntaxNode[] { InitialValue })
            .OrderBy(node => node.Offset);
}

/// <summary>A type as written: a name (<c>UDINT</c>, <c>MyFb</c>) or <c>ARRAY[a..b, ...] OF name</c>.</summary>
public sealed class TypeSyntax
{
    internal TypeSyntax(TextSpan nameSpan, StType type, TextSpan span)
    {
        NameSpan = nameSpan;
        Type = type;
        Span = span;
    }

    /// <summary>The place of the type name; for an array, of the element type name.</summary>
    public TextSpan NameSpan { get; }

    public StType Type { get; }

    /// <summary>The place of the whole written type.</summary>
    public TextSpan Span { get; }
}
