/*
 * Runs a simultaneous rename of several spans in an AvalonEdit TextEditor. Setting Selections adds
 * the segments, records the first one's text, opens an undo group and starts intercepting typing,
 * pasting and keys. MultieditRenameService works out each edit on the segment under the caret, the
 * edit is kept only if the result is still a valid identifier, and it is written to all segments
 * together. Escape restores the recorded text. Enter, or Space or Tab at a segment's end, or the
 * caret leaving every segment, ends the session: EditionCompletedCommand runs, the undo group
 * closes and the segments are cleared. A new document rebuilds the segments, renderer and service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using Microsoft.Xaml.Behaviors;

namespace Jalmenex.STEditor.Editor.Multiedit;

public class MultieditBehavior : Behavior<TextEditor>
{
    public static readonly DependencyProperty SelectionsProperty =
        DependencyProperty.Register("Selections",
                                    typeof(IEnumerable<ISegment>),
                                    typeof(MultieditBehavior),
                                    new PropertyMetadata(Enumerable.Empty<ISegment>(), OnSelectionChanged));

    public static readonly DependencyProperty EditionCompletedCommandProperty =
        DependencyProperty.Register("EditionCompletedCommand",
                                    typeof(ICommand),
                                    typeof(MultieditBehavior),
                                    new PropertyMetadata(null));

    private MultiSelectionRenderer _renderer;
    private MultieditRenameService _renameService = new(new TextSegmentCollection<TextSegment>(), new TextDocument());
    /// <summary>
    /// The renderer and the rename service share this collection, so adding or clearing segments
    /// here changes both what is painted and what edits touch.
    /// </summary>
    private TextSegmentCollection<TextSegment> _selectionSegments;
    /// <summary>
    /// Text of the first segment when the session began. Escape writes it back, and completion
    /// compares the final text against it.
    /// </summary>
    private string _originalText = "";

    public IEnumerable<ISegment> Selections
    {
        get => (IEnumerable<ISegment>)GetValue(SelectionsProperty);
        set => SetValue(SelectionsProperty, value);
    }

    public ICommand EditionCompletedCommand
    {
        get => (ICommand)GetValue(EditionCompletedCommandProperty);
        set => SetValue(EditionCompletedCommandProperty, value);
    }

    private static void OnSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var behavior = (MultieditBehavior)d;

        // Only TextSegment instances are kept, and they are added to whatever the collection
        // already holds. A value containing none of them leaves everything untouched.
        var newSegments = ((IEnumerable<ISegment>)e.NewValue).OfType<TextSegment>();

        if (!newSegments.Any())
            return;

        foreach (var segment in newSegments)
            behavior._selectionSegments.Add(segment);

        behavior._originalText = behavior.AssociatedObject.Document.GetText(behavior._selectionSegments.FirstSegment);
        behavior._renameService.CurrentText = behavior._originalText;

        // The group opened here is closed in CompleteEditing, so the whole rename undoes as one
        // step.
        behavior.AssociatedObject.Document.UndoStack.StartUndoGroup();

        behavior.AssociatedObject.TextArea.TextView.InvalidateLayer(KnownLayer.Selection);

        behavior.AttachToEditEvents();
    }

    private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        var text = e.Text;
        // Marking the input handled stops the editor from inserting it. The characters reach the
        // document only through the segment update.
        e.Handled = true;

        var editor = (TextEditor)sender;
        UpdateSegmentsWithNewText(text, editor);
    }

    private void OnPaste(object sender, DataObjectPastingEventArgs e)
    {
        // The paste is cancelled and its text is applied to every segment instead. Data that is
        // not a string gives null, and the update ignores null.
        e.CancelCommand();
        var text = e.SourceDataObject.GetData("Text") as string;

        e.Handled = true;

        var editor = (TextEditor)sender;
        UpdateSegmentsWithNewText(text, editor);
    }

    /// <summary>
    /// Обновляет все сегменты новым текстом.
    /// </summary>
    /// <param name="text">Новый текст сегментов.</param>
    /// <param name="editor">Текстовый редактор.</param>
    private void UpdateSegmentsWithNewText(string text, TextEditor editor)
    {
        var multieditBehavior = Interaction.GetBehaviors(editor)
                                           .OfType<MultieditBehavior>()
                                           .FirstOrDefault();

        if (multieditBehavior == null || text == null)
            return;

        var renameService = multieditBehavior._renameService;

        string updatedText;
        ISegment updatedTextSegment;
        if (editor.SelectionLength == 0)
        {
            (updatedText, updatedTextSegment) = renameService.GetUpdatedSegmentText(text, editor.CaretOffset);
        }
        else
        {
            (updatedText, updatedTextSegment) =
                renameService.GetUpdatedSegmentText(text, editor.SelectionStart, editor.SelectionLength);
        }

        // An edit that would leave an empty or invalid identifier is dropped, so the keystroke
        // changes nothing.
        if (!renameService.IsNewSegmentValid(updatedText))
            return;

        UpdateTextInEditor(editor, updatedText, text.Length, updatedTextSegment);
    }

    private void UpdateTextInEditor(TextEditor editor, string newText, int textLengthDelta, ISegment segment)
    {
        // The caret's position inside the segment is taken before the replacement shifts the
        // document.
        var caretOffsetInSegment = editor.SelectionLength != 0
            ? editor.SelectionStart - segment.Offset
            : editor.CaretOffset - segment.Offset;

        try
        {
            // The handler is detached while the segments are rewritten. Otherwise a caret moved by
            // the replacement to a spot outside every segment could end the session mid-edit.
            editor.TextArea.Caret.PositionChanged -= OnPositionChanged;
            editor.BeginChange();
            _renameService.UpdateSegments(newText);
            editor.SelectionLength = 0;
            // Example: a segment at offset 10 holding "foo" with the caret at 12; typing "x" gives
            // "foxo" and a caret at 10 + 2 + 1 = 13, right after the new character.
            editor.CaretOffset = segment.Offset + caretOffsetInSegment + textLengthDelta;
        }
        finally
        {
            editor.EndChange();
            editor.TextArea.Caret.PositionChanged += OnPositionChanged;
        }
    }

    private void AttachToEditEvents()
    {
        DataObject.AddPastingHandler(AssociatedObject, OnPaste);
        AssociatedObject.PreviewTextInput += OnPreviewTextInput;
        AssociatedObject.PreviewKeyDown += OnKeyDown;
        AssociatedObject.TextArea.Caret.PositionChanged += OnPositionChanged;
    }

    private void DetachFromEditEvents()
    {
        DataObject.RemovePastingHandler(AssociatedObject, OnPaste);
        AssociatedObject.PreviewKeyDown -= OnKeyDown;
        AssociatedObject.PreviewTextInput -= OnPreviewTextInput;
        AssociatedObject.TextArea.Caret.PositionChanged -= OnPositionChanged;
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            e.Handled = true;
            // Every segment gets back the starting text before completion, so the reported
            // HasChanged is false.
            _renameService.UpdateSegments(_originalText);
            CompleteEditing();
            return;
        }

        if (e.Key == Key.Enter)
        {
            e.Handled = true;
            CompleteEditing();
            return;
        }

        if (e.Key == Key.Delete)
        {
            e.Handled = true;
            DeleteText(isBackspaceKey: false);
            return;
        }

        if (e.Key == Key.Back)
        {
            e.Handled = true;
            DeleteText(isBackspaceKey: true);
            return;
        }

        // Space and Tab are never inserted during a session. They end it only when the caret sits
        // at the end of its segment.
        if (e.Key is Key.Space or Key.Tab)
        {
            e.Handled = true;
            var segment = _renameService.SelectSegmentByPosition(AssociatedObject.CaretOffset);

            if (segment.EndOffset == AssociatedObject.CaretOffset)
            {
                CompleteEditing();
            }
        }
    }

    private void DeleteText(bool isBackspaceKey)
    {
        int SingleDeletionCaretMoveDelta()
        {
            return isBackspaceKey ? -1 : 0;
        }

        // An InvalidOperationException comes from deleting past a segment boundary, or from First
        // when the caret is in no segment. It is swallowed, so the key does nothing.
        try
        {
            var editor = AssociatedObject;

            var isSelected = editor.SelectionLength != 0;
            var caretPosition = isSelected
                ? editor.SelectionStart
                : editor.CaretOffset;

            string updatedText;
            ISegment updatedTextSegment;
            if (!isSelected)
            {
                (updatedText, updatedTextSegment) =
                    _renameService.GetUpdatedSegmentTextOnDeletion(caretPosition, isBackspaceKey);
            }
            else
            {
                (updatedText, updatedTextSegment) =
                    _renameService.GetUpdatedSegmentText("", caretPosition, editor.SelectionLength);
            }

            // An empty result fails validation, so the last remaining character of a segment
            // cannot be deleted.
            if (!_renameService.IsNewSegmentValid(updatedText))
                return;

            // Example: segment "abc" at offset 5 with the caret at 7. Backspace gives "ac" and a
            // caret at 5 + 2 - 1 = 6; Delete gives "ab" and a caret at 7.
            var caretDelta = isSelected ? 0 : SingleDeletionCaretMoveDelta();

            UpdateTextInEditor(editor, updatedText, caretDelta, updatedTextSegment);
        }
        catch (InvalidOperationException)
        {
        }
    }

    private void OnPositionChanged(object sender, EventArgs e)
    {
        // Both segment ends count as inside, so only a caret strictly outside every segment
        // finishes the session.
        if (_renameService.IsCompletesRenaming(AssociatedObject.CaretOffset))
        {
            CompleteEditing();
        }
    }

    private void CompleteEditing()
    {
        DetachFromEditEvents();

        // HasChanged compares the final text with the captured original, so retyping the same name
        // reports no change.
        EditionCompletedCommand?.Execute(new MultieditCompletedParameter(_originalText != _renameService.CurrentText,
                                                                         _renameService.CurrentText));

        AssociatedObject.Document.UndoStack.EndUndoGroup();
        // Clearing the shared collection empties the renderer and the rename service, so the next
        // Selections value starts from an empty set.
        _selectionSegments?.Clear();
        AssociatedObject.TextArea.TextView.InvalidateLayer(KnownLayer.Selection);
    }

    private void OnDocumentChanged(object sender, EventArgs e)
    {
        if (AssociatedObject.Document == null)
            return;

        if (_renderer != null)
            AssociatedObject.TextArea.TextView.BackgroundRenderers.Remove(_renderer);

        // Binding the collection to the document makes segment offsets follow later edits
        // automatically.
        _selectionSegments = new TextSegmentCollection<TextSegment>(AssociatedObject.Document);
        _renderer = new MultiSelectionRenderer(_selectionSegments);
        _renameService = new MultieditRenameService(_selectionSegments, AssociatedObject.Document);

        AssociatedObject.TextArea.TextView.BackgroundRenderers.Add(_renderer);
    }

    protected override void OnAttached()
    {
        base.OnAttached();

        AssociatedObject.DocumentChanged += OnDocumentChanged;
        // A document set before attaching raises no DocumentChanged, so its segments are built here.
        OnDocumentChanged(AssociatedObject, EventArgs.Empty);
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();

        AssociatedObject.DocumentChanged -= OnDocumentChanged;
        // Handlers are removed whether or not a session is open; removing a handler that is not
        // attached does nothing.
        DetachFromEditEvents();
        AssociatedObject.TextArea.TextView.BackgroundRenderers.Remove(_renderer);
        _renderer = null;
        _selectionSegments?.Clear();
        _selectionSegments = null;
        _renameService = null;
    }
}
