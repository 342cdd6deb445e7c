// Stand-in for the ST language library: the symbols of a unit, the places where names are declared and used.
using StParser;

namespace Jalmenex.STLanguage.Domain.SyntaxTree.Symbols;

/// <summary>A name at a place in a source file. Line and column are 1-based.</summary>
public interface ISymbol
{
    int Line { get; }

    int Column { get; }

    int Offset { get; }

    int Length { get; }

    /// <summary>The id (GUID text) of the source file that holds the symbol.</summary>
    string ParentSourceFileId { get; }
}

/// <summary>Base of the symbols: keeps the name and the place.</summary>
public abstract class Symbol : ISymbol
{
    protected Symbol(string name, TextSpan span, string parentSourceFileId)
    {
        Name = name;
        Span = span;
        ParentSourceFileId = parentSourceFileId;
    }

    public string Name { get; }

    public TextSpan Span { get; }

    public int Line => Span.Line;

    public int Column => Span.Column;

    public int Offset => Span.Offset;

    public int Length => Span.Length;

    public string ParentSourceFileId { get; }

    public override string ToString() => $"{GetType().Name} '{Name}' ({Line},{Column}) in {ParentSourceFileId}";
}

/// <summary>The name of a function in its own header.</summary>
public sealed class FunctionDeclarationSymbol : Symbol
{
    public FunctionDeclarationSymbol(string name, TextSpan span, string parentSourceFileId) : base(name, span, parentSourceFileId)
    {
    }
}

/// <summary>The name of a function block in its own header.</summary>
public sealed class FunctionBlockDeclarationSymbol : Symbol
{
    public FunctionBlockDeclarationSymbol(string name, TextSpan span, string parentSourceFileId) : base(name, span, parentSourceFileId)
    {
    }
}

/// <summary>A call of a function, <c>f(...)</c>: the span of its name. Recorded also when no such function exists yet.</summary>
public sealed class FunctionInvocationSymbol : Symbol
{
    public FunctionInvocationSymbol(string name, TextSpan span, string parentSourceFileId) : base(name, span, parentSourceFileId)
    {
    }
}

/// <summary>The function's own name used as its result variable in its body (<c>Add := a + b;</c>).</summary>
public sealed class FunctionResultSymbol : Symbol
{
    public FunctionResultSymbol(string name, TextSpan span, string parentSourceFileId) : base(name, span, parentSourceFileId)
    {
    }
}

/// <summary>
/// The declaration of a function block instance, <c>inst : MyFb;</c>: the span of the type name <c>MyFb</c>,
/// which is how a function block is used. <see cref="Symbol.Name"/> is the function block's name as written.
/// </summary>
public sealed class FunctionBlockInstanceDeclarationSymbol : Symbol
{
    public FunctionBlockInstanceDeclarationSymbol(string templateName, TextSpan span, string parentSourceFileId)
        : base(templateName, span, parentSourceFileId)
    {
    }

    public string TemplateName => Name;
}

/// <summary>The name of a variable in its declaration.</summary>
public sealed class VariableDeclarationSymbol : Symbol
{
    public VariableDeclarationSymbol(string name, TextSpan span, string parentSourceFileId) : base(name, span, parentSourceFileId)
    {
    }
}

/// <summary>A use of one of the unit's own variables in its statements.</summary>
public sealed class VariableUsageSymbol : Symbol
{
    public VariableUsageSymbol(string name, TextSpan span, string parentSourceFileId) : base(name, span, parentSourceFileId)
    {
    }
}

/// <summary>
/// A use of a variable declared in another unit: the member in <c>inst.member</c> or <c>inst(member := x)</c>,
/// or a named function argument <c>f(member := x)</c>. <see cref="OwnerUnitName"/> is the function block or
/// function that declares it.
/// </summary>
public sealed class MemberUsageSymbol : Symbol
{
    public MemberUsageSymbol(string memberName, TextSpan span, string parentSourceFileId, string ownerUnitName)
        : base(memberName, span, parentSourceFileId)
    {
        OwnerUnitName = ownerUnitName;
    }

    public string OwnerUnitName { get; }
}
