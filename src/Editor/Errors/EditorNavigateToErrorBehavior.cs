/*
 * Moves an AvalonEdit editor's caret to an error location that is set through an attached
 * property, scrolls to it and gives the editor keyboard focus. The work is done in the coerce
 * callback each time a value is set. The target must be the TextEditor itself, and an empty
 * location is passed through without touching the editor.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using Microsoft.Xaml.Behaviors;

namespace Jalmenex.STEditor.Editor.Errors
{
    public class EditorNavigateToErrorBehavior : Behavior<TextEditor>
    {
        public static readonly DependencyProperty ErrorCaretLocationProperty =
            DependencyProperty.RegisterAttached(
                "ErrorCaretLocation",
                typeof(TextLocation),
                typeof(EditorNavigateToErrorBehavior),
                new PropertyMetadata(new TextLocation(), null, OnErrorOffsetChanges));

        public static TextLocation GetErrorCaretLocation(DependencyObject obj)
        {
            return (TextLocation)obj.GetValue(ErrorCaretLocationProperty);
        }

        public static void SetErrorCaretLocation(DependencyObject obj, TextLocation value)
        {
            obj.SetValue(ErrorCaretLocationProperty, value);
        }

        /// <summary>
        /// Coerce callback; it returns the value unchanged and only acts on the editor.
        /// </summary>
        private static object OnErrorOffsetChanges(DependencyObject d, object baseValue)
        {
            var textEditor = (TextEditor) d;
            var textPosition = (TextLocation) baseValue;
            // The default TextLocation is empty, so the initial value does no navigation.
            if (textPosition.IsEmpty) return baseValue;

            // Cleared so that the caret move doesn't leave a previous selection in place.
            textEditor.TextArea.ClearSelection();
            textEditor.TextArea.Caret.Position = new TextViewPosition(textPosition.Line, textPosition.Column);
            // Scrolling uses the location read back from the caret rather than the requested one.
            var actualLocation = textEditor.TextArea.Caret.Location;

            // A height of zero means the editor hasn't been laid out yet, so scrolling and focus
            // are deferred to Loaded priority, after layout has run.
            if (textEditor.ActualHeight > 0.0)
            {
                textEditor.ScrollTo(actualLocation.Line, actualLocation.Column);

                Keyboard.Focus(textEditor);
                textEditor.TextArea.Focus();
            }
            else
                textEditor.Dispatcher.BeginInvoke(new Action(() =>
                {
                    textEditor.ScrollTo(actualLocation.Line, actualLocation.Column);

                    Keyboard.Focus(textEditor);
                    textEditor.TextArea.Focus();
                }), System.Windows.Threading.DispatcherPriority.Loaded);

            return baseValue;
        }
    }
}
