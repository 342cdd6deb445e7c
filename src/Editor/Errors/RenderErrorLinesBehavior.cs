/*
 * Draws error underlines in an AvalonEdit editor by installing an ErrorRenderer as a background
 * renderer and feeding it the bound Errors collection. On attach a renderer is built for the
 * current document. When the editor's document is swapped, the old renderer is removed and a new
 * one is built with the same errors. Each change of Errors is pushed into the renderer, and the
 * selection layer is invalidated so the text view redraws.
 */
using System.Collections.Generic;
using System.Windows;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using Microsoft.Xaml.Behaviors;
using StParser;

namespace Jalmenex.STEditor.Editor.Errors
{
    public class RenderErrorLinesBehavior : Behavior<TextEditor>
    {
        public static readonly DependencyProperty ErrorsProperty = DependencyProperty.Register(
            nameof(Errors), typeof( IReadOnlyCollection<ProgramError>), typeof(RenderErrorLinesBehavior),
            new FrameworkPropertyMetadata(OnErrorsChanged)
        );

        /// <summary>
        /// Exists only while the behavior is attached; it is replaced on each document change and
        /// cleared on detach.
        /// </summary>
        private ErrorRenderer _renderer;

        protected override void OnAttached()
        {
            base.OnAttached();

            _renderer = new ErrorRenderer(AssociatedObject.Document);
            
            AssociatedObject.DocumentChanged += OnDocumentChanged;
            // Registering it with the text view makes its Draw run whenever the view renders its
            // layers.
            AssociatedObject.TextArea.TextView.BackgroundRenderers.Add(_renderer);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.TextArea.TextView.BackgroundRenderers.Remove(_renderer);
            _renderer = null;

            AssociatedObject.DocumentChanged -= OnDocumentChanged;
        }

        private void OnDocumentChanged(object sender, System.EventArgs e)
        {
            // make sure the renderer is reset when the old document changes
            AssociatedObject.TextArea.TextView.BackgroundRenderers.Remove(_renderer);
            // Segments are tied to one document, so a new document needs a new renderer; the bound
            // errors are handed on to it.
            _renderer = new ErrorRenderer(AssociatedObject.Document);
            // A null Errors is skipped, so the new renderer keeps its empty default list.
            if (Errors != null)
                _renderer.Errors = Errors;
            AssociatedObject.TextArea.TextView.BackgroundRenderers.Add(_renderer);
        }

        public IReadOnlyCollection<ProgramError> Errors
        {
            get => (IReadOnlyCollection<ProgramError>) GetValue(ErrorsProperty);
            set => SetValue(ErrorsProperty, value);
        }

        private static void OnErrorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (RenderErrorLinesBehavior) d;

            // A null or differently typed value leaves the renderer's current errors in place.
            if (!(e.NewValue is IReadOnlyCollection<ProgramError> errors))
                return;

            instance._renderer.Errors = errors;
            // Selection is the layer the ErrorRenderer reports, so only that layer needs to be
            // redrawn.
            instance.AssociatedObject.TextArea.TextView.InvalidateLayer(KnownLayer.Selection);
        }
    }
}
