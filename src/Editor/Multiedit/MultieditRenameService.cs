/*
 * Computes and applies edits for a multi-segment rename. It finds the segment under a caret offset
 * and edits that segment's document text as a plain string, for an insertion, a selection
 * replacement or a single-character deletion. The result goes back to the caller for validation
 * before UpdateSegments writes it into every segment. CurrentText tracks the last text written.
 */
using System;
using System.Linq;
using System.Text;
using ICSharpCode.AvalonEdit.Document;
using Jalmenex.STLanguage.Domain.Analyzers;

namespace Jalmenex.STEditor.Editor.Multiedit;

internal class MultieditRenameService
{
    private readonly TextSegmentCollection<TextSegment> _selectionSegments;
    private readonly TextDocument _document;
    public string CurrentText { get; set; } = "";

    public MultieditRenameService(TextSegmentCollection<TextSegment> selectionSegments, TextDocument document)
    {
        _selectionSegments = selectionSegments;
        _document = document;
    }

    public bool IsCompletesRenaming(int caretPosition)
    {
        // Both ends count as inside, so a caret right after the last character keeps the session
        // open.
        return !_selectionSegments.Any(s => IsWithinSegment(caretPosition, s));
    }

    public (string newSegmentText, ISegment segment) GetUpdatedSegmentText(string newText, int selectionStart,
                                                                           int selectionLength)
    {
        var segment = SelectSegmentByPosition(selectionStart);
        var oldText = _document.GetText(segment);
        var innerSelectionStart = selectionStart - segment.StartOffset;

        // If the selection reaches past the segment's end, Remove throws and the old text comes
        // back unchanged. Example: "count" with a selection from inner index 1 of length 3 and new
        // text "X" gives "cXt".
        try
        {
            var sb = new StringBuilder(oldText)
                    .Remove(innerSelectionStart, selectionLength)
                    .Insert(innerSelectionStart, newText);

            return (sb.ToString(), segment);
        }
        catch (Exception)
        {
            return (oldText, segment);
        }
    }

    public (string newSegmentText, ISegment segment) GetUpdatedSegmentText(string newText, int caretPosition)
    {
        var segment = SelectSegmentByPosition(caretPosition);
        var oldText = _document.GetText(segment);
        var caretInnerPosition = caretPosition - segment.StartOffset;

        return (oldText.Insert(caretInnerPosition, newText), segment);
    }

    public (string newSegmentText, ISegment segment) GetUpdatedSegmentTextOnDeletion(int caretPosition,
                                                                                     bool isBackspaceKey)
    {
        var segment = SelectSegmentByPosition(caretPosition);
        var oldText = _document.GetText(segment);
        // Index of the character before the caret. Backspace removes that character and Delete
        // removes the next one. Each throws at the segment edge where nothing is left to remove.
        var caretInnerPosition = caretPosition - segment.StartOffset - 1;

        if (isBackspaceKey)
        {
            if (caretInnerPosition == -1)
                throw new InvalidOperationException(caretInnerPosition.ToString());

            return (oldText.Remove(caretInnerPosition, 1), segment);
        }

        if (caretInnerPosition == segment.Length - 1)
            throw new InvalidOperationException(caretInnerPosition.ToString());

        return (oldText.Remove(caretInnerPosition + 1, 1), segment);
    }

    public TextSegment SelectSegmentByPosition(int caretPosition)
    {
        // First throws InvalidOperationException when the caret is in no segment. Where two
        // segments touch, the earlier one in the collection wins.
        return _selectionSegments.First(s => IsWithinSegment(caretPosition, s));
    }

    public bool IsNewSegmentValid(string newValue)
    {
        return !string.IsNullOrEmpty(newValue) && AnalizerHelper.IsIdentifierValid(newValue);
    }

    public void UpdateSegments(string newValue)
    {
        CurrentText = newValue;
        foreach (var segment in _selectionSegments)
        {
            _document.Replace(segment, newValue);
        }
    }

    private static bool IsWithinSegment(int caretPosition, TextSegment s)
    {
        return s.StartOffset <= caretPosition && s.EndOffset >= caretPosition;
    }
}
