// Stand-in for the ST language library: finds the code actions for the name under the caret.
using Jalmenex.STLanguage.Application;
using Jalmenex.STLanguage.Domain.SyntaxTree.Symbols;
using Jalmenex.STLanguage.SourceModel.CodeActions;

namespace Jalmenex.STLanguage.Domain.Compilation;

/// <summary>
/// For a variable, a function name or a function block type name under the caret: go to its definition
/// (not offered on the definition itself), go to each usage across units, rename it (its declaration and every
/// usage across units). Elements of system units get only go-to-usage actions; usages in system units are left out.
/// </summary>
internal static class CodeActionFinder
{
    public static IReadOnlyList<CodeAction> Find(IReadOnlyList<CompilationUnit> all, CompilationUnit unit, int caretOffset)
    {
        var symbol = unit.Symbols
            .Where(candidate => candidate.Offset <= caretOffset && caretOffset <= candidate.Offset + candidate.Length)
            .OrderBy(candidate => candidate.Length)
            .FirstOrDefault();
        var users = all.Where(candidate => !candidate.IsSystem).ToList();
        switch (symbol)
        {
            case VariableDeclarationSymbol or VariableUsageSymbol:
                return VariableActions(users, unit, symbol.Name, symbol);
            case MemberUsageSymbol member:
            {
                var owner = all.FirstOrDefault(candidate =>
                    Same(candidate.FunctionBlock?.Name, member.OwnerUnitName) || Same(candidate.Function?.Name, member.OwnerUnitName));
                return owner is null ? Array.Empty<CodeAction>() : VariableActions(users, owner, member.Name, symbol);
            }
            case FunctionDeclarationSymbol or FunctionResultSymbol:
                return UnitActions(users, unit, symbol);
            case FunctionInvocationSymbol invocation:
            {
                var target = all.FirstOrDefault(candidate => Same(candidate.Function?.Name, invocation.Name));
                return target is null ? Array.Empty<CodeAction>() : UnitActions(users, target, symbol);
            }
            case FunctionBlockDeclarationSymbol:
                return UnitActions(users, unit, symbol);
            case FunctionBlockInstanceDeclarationSymbol instance:
            {
                var target = all.FirstOrDefault(candidate => Same(candidate.FunctionBlock?.Name, instance.TemplateName));
                return target is null ? Array.Empty<CodeAction>() : UnitActions(users, target, symbol);
            }
            default:
                return Array.Empty<CodeAction>();
        }
    }

    private static IReadOnlyList<CodeAction> VariableActions(IReadOnlyList<CompilationUnit> users, CompilationUnit owner, string name, Symbol atCaret)
    {
        var declaration = owner.Symbols.OfType<VariableDeclarationSymbol>().FirstOrDefault(symbol => Same(symbol.Name, name));
        if (declaration is null)
        {
            return Array.Empty<CodeAction>();
        }

        var usages = owner.Symbols.OfType<VariableUsageSymbol>().Where(symbol => Same(symbol.Name, name)).Cast<Symbol>()
            .Concat(users.SelectMany(unit => unit.Symbols.OfType<MemberUsageSymbol>())
                .Where(symbol => Same(symbol.OwnerUnitName, owner.Name) && Same(symbol.Name, name)))
            .ToList();
        return Actions(owner, declaration, usages, usages, atCaret);
    }

    private static IReadOnlyList<CodeAction> UnitActions(IReadOnlyList<CompilationUnit> users, CompilationUnit target, Symbol atCaret)
    {
        Symbol? declaration = target.Symbols.FirstOrDefault(symbol => symbol is FunctionDeclarationSymbol or FunctionBlockDeclarationSymbol);
        if (declaration is null)
        {
            return Array.Empty<CodeAction>();
        }

        List<Symbol> usages = declaration is FunctionDeclarationSymbol
            ? users.SelectMany(unit => unit.Symbols.OfType<FunctionInvocationSymbol>()).Where(symbol => Same(symbol.Name, target.Name)).Cast<Symbol>().ToList()
            : users.SelectMany(unit => unit.Symbols.OfType<FunctionBlockInstanceDeclarationSymbol>()).Where(symbol => Same(symbol.Name, target.Name)).Cast<Symbol>().ToList();
        var renamed = usages.Concat(target.Symbols.OfType<FunctionResultSymbol>()).ToList();
        return Actions(target, declaration, usages, renamed, atCaret);
    }

    private static IReadOnlyList<CodeAction> Actions(CompilationUnit owner, Symbol declaration, IReadOnlyList<Symbol> usages,
        IReadOnlyList<Symbol> renamedUsages, Symbol atCaret)
    {
        var actions = new List<CodeAction>();
        var onDeclaration = declaration.ParentSourceFileId == atCaret.ParentSourceFileId && declaration.Offset == atCaret.Offset;
        if (!owner.IsSystem && !onDeclaration)
        {
            actions.Add(new GotoDefinitionAction(declaration.Line, declaration.Column, declaration.Length, declaration.ParentSourceFileId));
        }

        actions.AddRange(usages.Select(usage => new GotoUsageAction(usage.Line, usage.Column, usage.Length, usage.ParentSourceFileId)));
        if (!owner.IsSystem)
        {
            actions.Add(new RenameSymbolAction(new[] { declaration }.Concat(renamedUsages)));
        }

        return actions;
    }

    private static bool Same(string? a, string? b) => a is not null && b is not null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}
