// Stand-in for the ST language library: the documentation of functions and function blocks, read from /// lines.
using StParser.Statements;

namespace Jalmenex.STLanguage.Domain.Documentation;

/// <summary>What <c>///</c> lines above a function say; every value is an empty string when not written.</summary>
public sealed class FunctionDocumentation
{
    public FunctionDocumentation(string author = "", string description = "", string groupName = "",
        string outputDescription = "", string password = "")
    {
        Author = author;
        Description = description;
        GroupName = groupName;
        OutputDescription = outputDescription;
        Password = password;
    }

    public string Author { get; }

    public string Description { get; }

    public string GroupName { get; }

    /// <summary>What the function's result is.</summary>
    public string OutputDescription { get; }

    public string Password { get; }

    /// <summary>The tags Author, Description, GroupName, OutputDescription and Password; untagged text counts as Description.</summary>
    public static FunctionDocumentation From(DocumentationTags tags) =>
        new(tags.Get("Author") ?? string.Empty, tags.Get("Description") ?? tags.UntaggedText,
            tags.Get("GroupName") ?? string.Empty, tags.Get("OutputDescription") ?? string.Empty,
            tags.Get("Password") ?? string.Empty);
}

/// <summary>What <c>///</c> lines above a function block say; every value is an empty string when not written.</summary>
public sealed class FunctionBlockDocumentation
{
    public FunctionBlockDocumentation(string author = "", string description = "", string groupName = "", string password = "")
    {
        Author = author;
        Description = description;
        GroupName = groupName;
        Password = password;
    }

    public string Author { get; }

    public string Description { get; }

    public string GroupName { get; }

    public string Password { get; }

    /// <summary>The tags Author, Description, GroupName and Password; untagged text counts as Description.</summary>
    public static FunctionBlockDocumentation From(DocumentationTags tags) =>
        new(tags.Get("Author") ?? string.Empty, tags.Get("Description") ?? tags.UntaggedText,
            tags.Get("GroupName") ?? string.Empty, tags.Get("Password") ?? string.Empty);
}
