// Stand-in for AvalonEdit's OffsetChangeMappingType: how a replacement moves the offsets around it.
namespace ICSharpCode.AvalonEdit.Document;

public enum OffsetChangeMappingType
{
    /// <summary>
    /// One replacement: offsets before it stay, offsets after it shift; an offset inside the removed text moves to the
    /// end of the inserted text, an offset at its start stays there (for a pure insertion it moves behind the text).
    /// </summary>
    Normal,

    /// <summary>First the old text is removed, then the new text is inserted at the same offset.</summary>
    RemoveAndInsert,

    /// <summary>
    /// Character by character: offsets inside the replaced text keep their place; the difference in length is
    /// inserted or removed at the end.
    /// </summary>
    CharacterReplace,
}
