// Stand-in for the ST parser library: /// documentation lines and their tags.
namespace StParser.Statements;

/// <summary>
/// One <c>///</c> line. Tags are written <c>&lt;Name&gt;text&lt;/Name&gt;</c>; a tag may open on one line and
/// close on a later one. A part of the line that cannot be read as tags (e.g. <c>&lt;Au</c> while typing) is
/// the <see cref="Invalid"/> child.
/// </summary>
public sealed class DocumentationLineStatement : Statement
{
    /// <summary>The text after <c>///</c>.</summary>
    public string Content { get; internal set; } = string.Empty;

    /// <summary>Offset of <see cref="Content"/> in the source.</summary>
    public int ContentOffset { get; internal set; }

    public InvalidDocumentationStatement? Invalid { get; internal set; }

    public override IEnumerable<ISyntaxNode> Children =>
        Invalid is null ? Array.Empty<ISyntaxNode>() : new ISyntaxNode[] { Invalid };
}

/// <summary>The unreadable rest of a documentation line, from the first bad '&lt;' to the end of the line.</summary>
public sealed class InvalidDocumentationStatement : Statement
{
    public string Text { get; internal set; } = string.Empty;
}

/// <summary>One tag read from documentation lines: <c>&lt;Name&gt;Value&lt;/Name&gt;</c>.</summary>
public sealed class DocumentationTag
{
    internal DocumentationTag(string name, string value, TextSpan span)
    {
        Name = name;
        Value = value;
        Span = span;
    }

    public string Name { get; }

    /// <summary>The text between the tags, trimmed; lines of a tag over several lines are joined with '\n'.</summary>
    public string Value { get; }

    /// <summary>The place of the opening tag.</summary>
    public TextSpan Span { get; }
}

/// <summary>Something wrong with the tags of documentation lines (an unclosed or unmatched tag).</summary>
public sealed record DocumentationProblem(TextSpan Span, string Message);

/// <summary>The tags of the documentation lines of one element, read across the lines.</summary>
public sealed class DocumentationTags
{
    private static readonly System.Text.RegularExpressions.Regex Tag =
        new(@"<(/?)([A-Za-z_][A-Za-z0-9_]*)>", System.Text.RegularExpressions.RegexOptions.CultureInvariant);

    private DocumentationTags(IReadOnlyList<DocumentationTag> tags, string untaggedText, IReadOnlyList<DocumentationProblem> problems)
    {
        Tags = tags;
        UntaggedText = untaggedText;
        Problems = problems;
    }

    public IReadOnlyList<DocumentationTag> Tags { get; }

    /// <summary>Text written outside any tag, trimmed.</summary>
    public string UntaggedText { get; }

    public IReadOnlyList<DocumentationProblem> Problems { get; }

    /// <summary>The value of the last tag named <paramref name="name"/> (any case), or null.</summary>
    public string? Get(string name) =>
        Tags.LastOrDefault(tag => string.Equals(tag.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;

    /// <summary>Reads the tags of <paramref name="lines"/> in order; the unreadable part of a line is skipped.</summary>
    public static DocumentationTags Read(IEnumerable<DocumentationLineStatement> lines)
    {
        var tags = new List<DocumentationTag>();
        var problems = new List<DocumentationProblem>();
        var untagged = new List<string>();
        string? openName = null;
        var openSpan = default(TextSpan);
        var openText = new List<string>();

        foreach (var line in lines)
        {
            var readable = line.Invalid is null ? line.Content : line.Content[..(line.Invalid.Offset - line.ContentOffset)];
            var position = 0;
            foreach (System.Text.RegularExpressions.Match match in Tag.Matches(readable))
            {
                AddText(readable[position..match.Index]);
                position = match.Index + match.Length;
                var span = new TextSpan(line.ContentOffset + match.Index, match.Length, line.Line, line.Column + 3 + match.Index);
                var name = match.Groups[2].Value;
                if (match.Groups[1].Value.Length == 0)
                {
                    if (openName is not null)
                    {
                        problems.Add(new DocumentationProblem(openSpan, $"The tag <{openName}> is not closed before <{name}>"));
                    }

                    openName = name;
                    openSpan = span;
                    openText.Clear();
                }
                else if (openName is null || !string.Equals(openName, name, StringComparison.OrdinalIgnoreCase))
                {
                    problems.Add(new DocumentationProblem(span, $"The closing tag </{name}> has no opening tag <{name}>"));
                }
                else
                {
                    tags.Add(new DocumentationTag(openName, string.Join("\n", openText).Trim(), openSpan));
                    openName = null;
                }
            }

            AddText(readable[position..]);
        }

        if (openName is not null)
        {
            problems.Add(new DocumentationProblem(openSpan, $"The tag <{openName}> is not closed with </{openName}>"));
        }

        return new DocumentationTags(tags, string.Join("\n", untagged).Trim(), problems);

        void AddText(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return;
            (openName is null ? untagged : openText).Add(text.Trim());
        }
    }

    /// <summary>Index of the first '&lt;' in <paramref name="content"/> that does not start a whole tag, or -1.</summary>
    internal static int FindUnreadablePart(string content)
    {
        var position = 0;
        while (true)
        {
            var open = content.IndexOf('<', position);
            if (open < 0)
            {
                return -1;
            }

            var match = Tag.Match(content, open);
            if (!match.Success || match.Index != open)
            {
                return open;
            }

            position = open + match.Length;
        }
    }
}
