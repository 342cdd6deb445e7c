// Stand-in for the ST language library: the stored source text of one unit and the store of such documents.
namespace Jalmenex.STLanguage.Domain;

/// <summary>A unit's source text, file id (GUID text) and name. Changes give new documents.</summary>
public sealed class UserSourceDocument
{
    public UserSourceDocument(string sourceCode, string fileId, string name)
    {
        Code = sourceCode;
        FileId = fileId;
        Name = name;
    }

    public string Code { get; }

    public string FileId { get; }

    public string Name { get; }

    public UserSourceDocument SetNewCode(string code) => new(code, FileId, Name);

    public UserSourceDocument UpdateName(string name) => new(Code, FileId, name);
}

public interface ISourceDocumentRepository
{
    /// <summary>The document with that id, or null.</summary>
    UserSourceDocument? LoadByFileId(string fileId);

    /// <summary>Adds the document or replaces the one with the same file id.</summary>
    void Store(UserSourceDocument document);

    void RemoveByFileId(string fileId);
}
