/*
 * Keeps at most one editor presenter per source file id, stored in a dictionary. Add throws on an
 * id that is already present and GetBySourceFileId throws on an unknown id, so callers check
 * ContainsBySourceFileId first. Remove ignores unknown ids.
 */
using System.Collections.Generic;

namespace Jalmenex.STEditor.Infrastructure.Adapters;

public sealed class EditorPresenterCollection
{
    private readonly Dictionary<string, EditorPresenter> _presenters = new();

    public bool ContainsBySourceFileId(string sourceFileId)
    {
        return _presenters.ContainsKey(sourceFileId);
    }

    public EditorPresenter GetBySourceFileId(string sourceFileId)
    {
        return _presenters[sourceFileId];
    }

    public void Add(string sourceFileId, EditorPresenter presenter)
    {
        _presenters.Add(sourceFileId,presenter);
    }

    public IEnumerable<EditorPresenter> GetAllPresenters()
    {
        return _presenters.Values;
    }

    public void Remove(string sourceFileId)
    {
        _presenters.Remove(sourceFileId);
    }
}
