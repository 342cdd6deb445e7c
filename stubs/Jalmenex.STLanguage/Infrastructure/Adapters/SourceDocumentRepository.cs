// Stand-in for the ST language library: the in-memory store of source documents.
using Jalmenex.STLanguage.Domain;

namespace Jalmenex.STLanguage.Infrastructure.Adapters;

public sealed class SourceDocumentRepository : ISourceDocumentRepository
{
    private readonly object _gate = new();
    private readonly Dictionary<string, UserSourceDocument> _documents = new();

    public UserSourceDocument? LoadByFileId(string fileId)
    {
        lock (_gate)
        {
            return _documents.GetValueOrDefault(fileId);
        }
    }

    public void Store(UserSourceDocument document)
    {
        lock (_gate)
        {
            _documents[document.FileId] = document;
        }
    }

    public void RemoveByFileId(string fileId)
    {
        lock (_gate)
        {
            _documents.Remove(fileId);
        }
    }

    internal void Clear()
    {
        lock (_gate)
        {
            _documents.Clear();
        }
    }
}
