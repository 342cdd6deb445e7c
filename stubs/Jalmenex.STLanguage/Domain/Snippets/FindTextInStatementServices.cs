// Stand-in for the ST language library: finds, in the text before the caret, what the snippet list filters by.
namespace Jalmenex.STLanguage.Domain.Snippets;

/// <summary>
/// Given the text of the caret's line up to and including the typed character, gives the text the completion
/// list filters by, or null when no list should open. "///" means "show every documentation tag unfiltered".
/// </summary>
public interface IFindTextInStatementService
{
    string? FindBy(string symbolsBeforeCaret);
}

/// <summary>
/// The word being typed: the trailing run of letters, digits, '_' and '#' (so "T#" and "DT#" find their
/// templates); null when there is none or it starts with a digit (a number is being typed).
/// </summary>
public sealed class DefaultFindTextInStatementService : IFindTextInStatementService
{
    public string? FindBy(string symbolsBeforeCaret)
    {
        var word = TextBeforeCaret.TrailingWord(symbolsBeforeCaret, allowHash: true);
        return word.Length == 0 || char.IsDigit(word[0]) ? null : word;
    }
}

/// <summary>
/// On a valid documentation line: "///" right after the marker (nothing but spaces typed since), the open tag
/// being typed ("&lt;Au") after a '&lt;', otherwise null.
/// </summary>
public sealed class FindTextInDocumentationLineStatementService : IFindTextInStatementService
{
    public string? FindBy(string symbolsBeforeCaret)
    {
        var marker = symbolsBeforeCaret.LastIndexOf("///", StringComparison.Ordinal);
        if (marker < 0)
        {
            return null;
        }

        var rest = symbolsBeforeCaret[(marker + 3)..];
        if (rest.Trim().Length == 0)
        {
            return "///";
        }

        return TextBeforeCaret.OpenTag(rest);
    }
}

/// <summary>On an unreadable documentation line: the open tag being typed ("&lt;", "&lt;Au"), otherwise null.</summary>
public sealed class FindTextInInvalidDocumentationStatementService : IFindTextInStatementService
{
    public string? FindBy(string symbolsBeforeCaret) => TextBeforeCaret.OpenTag(symbolsBeforeCaret);
}

/// <summary>
/// In a call or member access (<c>inst(</c>, <c>inst(a := 1, b</c>, <c>inst.o</c>): the member name being typed
/// after the last '(', ',' or '.', possibly empty; null when the caret is elsewhere.
/// </summary>
public sealed class FindTextInIdentifierInvocationStatementService : IFindTextInStatementService
{
    public string? FindBy(string symbolsBeforeCaret)
    {
        var word = TextBeforeCaret.TrailingWord(symbolsBeforeCaret, allowHash: false);
        var before = symbolsBeforeCaret[..^word.Length].TrimEnd();
        return before.Length > 0 && before[^1] is '(' or ',' or '.' ? word : null;
    }
}

internal static class TextBeforeCaret
{
    public static string TrailingWord(string text, bool allowHash)
    {
        var start = text.Length;
        while (start > 0 && (char.IsLetterOrDigit(text[start - 1]) || text[start - 1] == '_' || (allowHash && text[start - 1] == '#')))
        {
            start--;
        }

        return text[start..];
    }

    /// <summary>"&lt;" plus the tag name typed after the last '&lt;' when that tag is still open; else null.</summary>
    public static string? OpenTag(string text)
    {
        var open = text.LastIndexOf('<');
        if (open < 0 || text.IndexOf('>', open) >= 0)
        {
            return null;
        }

        var tag = text[open..];
        return tag.Length > 1 && tag[1] == '/' ? null : tag.TrimEnd();
    }
}
