/*
 * Completion popup over an AvalonEdit text area that lists the supplied completion data in a
 * CompletionListExtended. Text and mouse-wheel input arriving at the text area are re-raised on
 * the window or the list, so the caret stays in the editor while the list reacts. Each caret move
 * inside the completion range reselects an item through the find-text service. Leaving that range,
 * typing a character that is not a letter or digit, or an empty list on load closes the window.
 * The selected item's description appears in a tooltip to the right, and DetachEvents removes
 * every handler that AttachEvents adds.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using Jalmenex.STLanguage.Domain.Snippets;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Jalmenex.STEditor.Infrastructure.Details.Snippets
{
    public class CompletionWindowExtended : CompletionWindowBase
    {
        private readonly IFindTextInStatementService _findTextInStatementService;
        public CompletionListExtended CompletionList => _completionList;

        private readonly CompletionListExtended _completionList = new();
        /// <summary>
        /// The tooltip is set to null after the window closes, so each handler checks it before
        /// use.
        /// </summary>
        private ToolTip _toolTip = new ToolTip();


        public CompletionWindowExtended(TextArea textArea, IEnumerable<ICompletionData> data, IFindTextInStatementService findTextInStatementService) : base(textArea)
        {
            _findTextInStatementService = findTextInStatementService;

            foreach (var item in data)
            {
                CompletionList.CompletionData.Add(item);
            }

            CloseAutomatically = true;
            SizeToContent = SizeToContent.Height;
            WindowStyle = WindowStyle.None;
            MaxHeight = 300;
            Width = 175;
            Content = _completionList;
            MinHeight = 15;
            MinWidth = 30;
            FontFamily = new FontFamily("Consolas");
            _toolTip.PlacementTarget = this;
            _toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            _toolTip.Closed += OnToolTipClosed;
            AttachEvents();
        }

        /// <summary>
        /// When the list box does not exist yet, the comparison is null != 0, which is true, so the
        /// window counts as having items.
        /// </summary>
        public bool HasItems => _completionList.ListBox?.Items.Count != 0;

        private void OnToolTipClosed(object sender, RoutedEventArgs e)
        {
            // Clearing the content releases the TextEditor built for the last description.
            if (_toolTip != null)
            {
                _toolTip.Content = null;
            }
        }

        private void OnCompletionListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = _completionList.SelectedItem;
            if (selectedItem == null || _toolTip == null)
            {
                return;
            }

            var description = selectedItem.Description;
            if (description != null)
            {
                // A string description is shown as ST-highlighted text in a transparent editor
                // without scroll bars; any other object becomes the tooltip content directly.
                if (description is string stringValue)
                {
                    _toolTip.Content = new TextEditor() 
                    { 
                        Text = stringValue,
                        FontFamily = new FontFamily("Consolas"),
                        SyntaxHighlighting = EditorView.StHighligher,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                        Background = Brushes.Transparent
                    };
                }
                else
                {
                    _toolTip.Content = description;
                }

                _toolTip.IsOpen = true;
            }
            else
            {
                _toolTip.IsOpen = false;
            }
        }

        public void SelectItems()
        {
            // The find service's result chooses the item to select; a null result leaves the
            // current selection unchanged.
            var symbolsBefor = TextArea.GetSymbolsInLineBefore(StartOffset, EndOffset);
            var textToSearch = _findTextInStatementService.FindBy(symbolsBefor);
            if (textToSearch != null)
            {
                _completionList.SelectItem(textToSearch);
            }

            
        }

        private void OnCompletionListInsertionRequested(object sender, EventArgs e)
        {
            Close();
            var selectedItem = _completionList.SelectedItem;
            // The anchor segment covers StartOffset to EndOffset, so completing replaces the text
            // typed since completion began.
            selectedItem?.Complete(TextArea, new AnchorSegment(TextArea.Document, StartOffset, EndOffset - StartOffset), e);
        }

        private void AttachEvents()
        {
            _completionList.Loaded += OnCompletionListLoaded;
            _completionList.InsertionRequested += OnCompletionListInsertionRequested;
            _completionList.SelectionChanged += OnCompletionListSelectionChanged;
            TextArea.Caret.PositionChanged += CaretPositionChanged;
            TextArea.MouseWheel += OnTextAreaMouseWheel;
            TextArea.PreviewTextInput += OnTextAreaPreviewTextInput;
            TextArea.TextEntered += OnTextAreaTextEntered;
        }

        private void OnCompletionListLoaded(object sender, RoutedEventArgs e)
        {
            if (!HasItems)
            {
                Close();
            }
        }

        protected override void DetachEvents()
        {
            _completionList.Loaded -= OnCompletionListLoaded;
            TextArea.TextEntered -= OnTextAreaTextEntered;
            _completionList.InsertionRequested -= OnCompletionListInsertionRequested;
            _completionList.SelectionChanged -= OnCompletionListSelectionChanged;
            TextArea.Caret.PositionChanged -= CaretPositionChanged;
            TextArea.MouseWheel -= OnTextAreaMouseWheel;
            TextArea.PreviewTextInput -= OnTextAreaPreviewTextInput;
            base.DetachEvents();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (_toolTip != null)
            {
                _toolTip.IsOpen = false; // make sure tooltip is closed
                _toolTip = null;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Keys reach the list only if nothing has handled them yet and the window is visible,
            // so a hidden window does not consume navigation keys.
            if (!e.Handled && Visibility == Visibility.Visible)
            {
                _completionList.HandleKey(e);
            }
        }

        private void OnTextAreaPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed characters are re-raised on this window as a preview and bubbling pair. The
            // original input counts as handled only if the window handled it.
            e.Handled = RaiseEventPair(this, PreviewTextInputEvent, TextInputEvent, new TextCompositionEventArgs(e.Device, e.TextComposition));
        }

        private void OnTextAreaMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = RaiseEventPair(GetScrollEventTarget(),
                                       PreviewMouseWheelEvent, MouseWheelEvent, new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta));
        }

        /// <summary>
        /// Prefers the scroll viewer, then the list box, then the list itself, and falls back to
        /// the window when there is no list.
        /// </summary>
        private UIElement GetScrollEventTarget()
        {
            if (_completionList == null)
                return this;
            if (_completionList.ScrollViewer != null)
                return _completionList.ScrollViewer;
            return _completionList.ListBox ?? (UIElement)_completionList;
        }

        public bool CloseAutomatically { get; set; }

        /// <inheritdoc/>
        protected override bool CloseOnFocusLost
        {
            // Turning off automatic closing also keeps the window open when it loses focus.
            get { return CloseAutomatically; }
        }

        /// <summary>
        /// Gets/Sets whether to close the completion window when the caret is at the beginning
        /// of the text where completion started. The default value is false.
        /// </summary>
        public bool CloseWhenCaretAtBeginning { get; set; }


        private void CaretPositionChanged(object sender, EventArgs e)
        {
            int offset = TextArea.Caret.Offset;
            // Example with StartOffset 10 and EndOffset 13: a caret at 10 closes the window only
            // when both flags are set. A caret at 9 or 14 closes it when CloseAutomatically is
            // set, and a caret at 11 reselects an item.
            if (offset == StartOffset && CloseAutomatically && CloseWhenCaretAtBeginning)
            {
                Close();
                return;
            }
            if (offset < StartOffset || offset > EndOffset)
            {
                if (CloseAutomatically)
                {
                    Close();
                    return;
                }
            }
            else
            {
                if (TextArea.Document != null)
                {
                    SelectItems();
                }
            }
            // The window must not be closed: start updating content
            if (PresentationSource.FromVisual(this) == null)
            {
                return;
            }
            if (!HasItems)
            {
                // An empty list hides the window instead of closing it, so the window can reappear
                // once items match again.
                Visibility = Visibility.Hidden;
                if (_toolTip != null)
                {
                    _toolTip.IsOpen = false; // make sure tooltip is closed
                }
            }
            else
            {
                Visibility = Visibility.Visible;
            }
        }

        private void OnTextAreaTextEntered(object sender, TextCompositionEventArgs e)
        {
            // Entering whitespace, or text whose first character is not a letter or digit, such as
            // a dot or a parenthesis, ends completion.
            if (string.IsNullOrWhiteSpace(e.Text) || !char.IsLetterOrDigit(e.Text[0]))
            {
                Close();
            }
        }

        private string GetSymbolsBefore(int caretPosition, int endPosition)
        {
            string symbolsBeforeCaret = TextArea.GetSymbolsInLineBefore(caretPosition, endPosition);
            if (string.IsNullOrWhiteSpace(symbolsBeforeCaret))
            {
                return string.Empty;
            }

            // Returns the trailing run of characters of the same kind as the last one. For
            // "a+=foo" the letter run gives "foo". For "foo+=" the index moves from 4 back to 3
            // and stops at the letter, giving "+=". Blank input gives an empty string.
            Func<char, bool> charValidation = char.IsLetterOrDigit(symbolsBeforeCaret[^1]) ? char.IsLetterOrDigit : c => !char.IsLetterOrDigit(c);

            var indexOfValidationBetweenCharacters = symbolsBeforeCaret.Length - 1;
            while (indexOfValidationBetweenCharacters > 0 && charValidation(symbolsBeforeCaret[indexOfValidationBetweenCharacters - 1]))
            {
                indexOfValidationBetweenCharacters--;
            }

            return symbolsBeforeCaret.Substring(indexOfValidationBetweenCharacters, symbolsBeforeCaret.Length - indexOfValidationBetweenCharacters);

        }
    }
}
