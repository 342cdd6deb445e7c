// Stand-in for the ST language library: the actions offered at the caret (base and rename).
using Jalmenex.STLanguage.Domain.SyntaxTree.Symbols;

namespace Jalmenex.STLanguage.Application;

/// <summary>An action offered at the caret; see also the go-to actions in SourceModel.CodeActions.</summary>
public abstract class CodeAction
{
}

/// <summary>
/// Renames one element: <see cref="ElementsToRename"/> holds its declaration and every usage, across units.
/// The declaration of a function or function block is a <see cref="FunctionDeclarationSymbol"/> or
/// <see cref="FunctionBlockDeclarationSymbol"/>.
/// </summary>
public sealed class RenameSymbolAction : CodeAction
{
    public RenameSymbolAction(IEnumerable<ISymbol> elementsToRename)
    {
        ElementsToRename = elementsToRename.ToArray();
    }

    public IEnumerable<ISymbol> ElementsToRename { get; }
}
