// Stand-in for the ST language library: checks of names typed in the editor.
using System.Text.RegularExpressions;
using StParser;

namespace Jalmenex.STLanguage.Domain.Analyzers;

public static class AnalizerHelper
{
    private static readonly Regex Identifier = new("^[A-Za-z_][A-Za-z0-9_]*$", RegexOptions.CultureInvariant);

    private static readonly HashSet<string> Reserved = new(
        Lexer.Keywords.Concat(new[] { "BOOL", "UDINT", "REAL", "TIME", "DT", "DATE_AND_TIME", "PI" }),
        StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// True for a valid ST identifier: a letter or '_' then letters, digits or '_', without "__", and not a
    /// reserved word, an elementary type name or a system constant (any case).
    /// </summary>
    public static bool IsIdentifierValid(string? text) =>
        !string.IsNullOrEmpty(text)
        && Identifier.IsMatch(text)
        && !text.Contains("__", StringComparison.Ordinal)
        && !Reserved.Contains(text);
}
