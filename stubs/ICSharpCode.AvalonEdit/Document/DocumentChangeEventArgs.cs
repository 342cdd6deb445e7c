// Stand-in for AvalonEdit's DocumentChangeEventArgs: one change of a TextDocument.
namespace ICSharpCode.AvalonEdit.Document;

public class DocumentChangeEventArgs : EventArgs
{
    internal DocumentChangeEventArgs(int offset, string removedText, string insertedText,
        OffsetChangeMappingType mappingType)
    {
        Offset = offset;
        RemovedText = new StringTextSource(removedText);
        InsertedText = new StringTextSource(insertedText);
        MappingType = mappingType;
    }

    public int Offset { get; }

    public ITextSource RemovedText { get; }

    public ITextSource InsertedText { get; }

    public int RemovalLength => RemovedText.Text.Length;

    public int InsertionLength => InsertedText.Text.Length;

    internal OffsetChangeMappingType MappingType { get; }

    /// <summary>
    /// Where an offset of the text before the change lies after it. Segment starts and ends, anchors and the caret
    /// all move this way.
    /// </summary>
    internal int GetNewOffset(int offset) => MappingType switch
    {
        OffsetChangeMappingType.RemoveAndInsert =>
            Map(Map(offset, Offset, RemovalLength, 0), Offset, 0, InsertionLength),
        OffsetChangeMappingType.CharacterReplace when InsertionLength > RemovalLength =>
            Map(offset, Offset + RemovalLength, 0, InsertionLength - RemovalLength),
        OffsetChangeMappingType.CharacterReplace =>
            Map(offset, Offset + InsertionLength, RemovalLength - InsertionLength, 0),
        _ => Map(offset, Offset, RemovalLength, InsertionLength),
    };

    /// <summary>Maps an offset through one replacement of <paramref name="removed"/> characters at
    /// <paramref name="at"/> by <paramref name="inserted"/> characters.</summary>
    private static int Map(int offset, int at, int removed, int inserted)
    {
        if (offset < at)
            return offset;
        if (offset == at)
            return removed == 0 ? at + inserted : at;
        if (offset <= at + removed)
            return at + inserted;
        return offset + inserted - removed;
    }
}
