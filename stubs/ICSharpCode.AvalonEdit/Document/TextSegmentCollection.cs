// Stand-in for AvalonEdit's TextSegmentCollection: a set of segments that can follow the changes of a document.
using System.Collections;
using System.Collections.ObjectModel;

namespace ICSharpCode.AvalonEdit.Document;

/// <summary>
/// Enumerates its segments in the order of their start offsets. Enumerating takes a snapshot, so the document may be
/// changed while the segments are walked (their offsets still follow). A segment belongs to one collection at most.
/// </summary>
public sealed class TextSegmentCollection<T> : ICollection<T>, IDocumentChangeTracker where T : TextSegment
{
    private readonly List<T> _segments = new();

    /// <summary>A collection that does not follow any document.</summary>
    public TextSegmentCollection()
    {
    }

    /// <summary>
    /// A collection whose segments move with the changes of the document: an insertion before a segment shifts it,
    /// one inside it (or at its end) grows it, a removal shrinks or moves it. The document keeps only a weak
    /// reference to the collection.
    /// </summary>
    public TextSegmentCollection(TextDocument textDocument)
    {
        ArgumentNullException.ThrowIfNull(textDocument);
        textDocument.AddChangeTracker(this);
    }

    public int Count => _segments.Count;

    bool ICollection<T>.IsReadOnly => false;

    /// <summary>The segment with the lowest start offset, or null when the collection is empty.</summary>
    public T? FirstSegment => _segments.MinBy(segment => segment.StartOffset);

    public void Add(T item)
    {
        ArgumentNullException.ThrowIfNull(item);
        if (item.Owner is not null)
            throw new ArgumentException("The segment already belongs to a collection.", nameof(item));
        item.Owner = this;
        _segments.Add(item);
    }

    public bool Remove(T item)
    {
        if (item is null || item.Owner != this)
            return false;
        item.Owner = null;
        return _segments.Remove(item);
    }

    public void Clear()
    {
        foreach (var segment in _segments)
            segment.Owner = null;
        _segments.Clear();
    }

    public bool Contains(T item) => item is not null && item.Owner == this;

    public void CopyTo(T[] array, int arrayIndex) => InStartOrder().CopyTo(array, arrayIndex);

    /// <summary>The segments that overlap or touch the range from offset to offset + length, in start order.</summary>
    public ReadOnlyCollection<T> FindOverlappingSegments(int offset, int length)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(length);
        var end = offset + length;
        return InStartOrder().Where(segment => segment.StartOffset <= end && segment.EndOffset >= offset).ToList()
            .AsReadOnly();
    }

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)InStartOrder()).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    void IDocumentChangeTracker.OnDocumentChanged(DocumentChangeEventArgs change)
    {
        foreach (var segment in _segments)
            segment.MoveWith(change);
    }

    private T[] InStartOrder() => _segments.OrderBy(segment => segment.StartOffset).ToArray();
}
