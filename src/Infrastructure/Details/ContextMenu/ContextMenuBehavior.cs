/*
 * Keeps a bindable caret offset in step with an AvalonEdit editor and, on a right-button press,
 * moves the caret to the spot under the mouse so the context menu acts on that position.
 * OnAttached subscribes three handlers and OnDetaching removes the same three. A right press moves
 * the caret through AvalonEdit's internal selection handler, reached by reflection. The caret
 * handler then copies the new offset into CaretPosition. When the menu opens, its ItemsSource
 * binding is re-read so its items reflect that state.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalmenex.STEditor.Infrastructure.Details.ContextMenu;

public class ContextMenuBehavior : Behavior<TextEditor>
{
    /// <summary>
    /// Bindable output, defaulting to 0 until the caret first moves; the behavior writes it from
    /// OnCaretPositionChanged.
    /// </summary>
    public static readonly DependencyProperty CaretPositionProperty =
          DependencyProperty.Register("CaretPosition",
                                      typeof(int),
                                      typeof(ContextMenuBehavior),
                                      new PropertyMetadata(0));

    public int CaretPosition
    {
        get { return (int)GetValue(CaretPositionProperty); }
        set { SetValue(CaretPositionProperty, value); }
    }

    protected override void OnAttached()
    {
        base.OnAttached();

        AssociatedObject.ContextMenuOpening += OnContextMenuOpening;
        AssociatedObject.TextArea.Caret.PositionChanged += OnCaretPositionChanged;
        AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
    }

    private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        // Forces the ItemsSource binding to re-read its source at opening time, instead of keeping
        // the items from the last opening.
        AssociatedObject.ContextMenu.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
    }

    private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Only the default input handler exposes MouseSelection; under any other active handler
        // the caret is left where it is.
        if (AssociatedObject.TextArea.ActiveInputHandler is not TextAreaDefaultInputHandler textAreaInputHander)
        {
            return;
        }

        try
        {
            // SelectionMouseHandler is not public, so it is looked up by its full name in
            // AvalonEdit's assembly.
            Type selectionMouseHandlerType =
                typeof(TextAreaDefaultInputHandler)
                .Assembly
                .GetType("ICSharpCode.AvalonEdit.Editing.SelectionMouseHandler")!;

            if (textAreaInputHander.MouseSelection.GetType() != selectionMouseHandlerType)
            {
                return;
            }

            // Non-public instance method taking a single MouseEventArgs; if it is not found, the
            // null-conditional call below does nothing.
            var miSetCaret =
                selectionMouseHandlerType
                .GetMethod("SetCaretOffsetToMousePosition",
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.Instance,
                        Type.DefaultBinder,
                        new[] { typeof(MouseEventArgs) },
                        Array.Empty<System.Reflection.ParameterModifier>());

            // Passing the right-button args places the caret at the click point, which raises
            // PositionChanged and so updates CaretPosition.
            miSetCaret?.Invoke(textAreaInputHander.MouseSelection, new object[] { e });
        }
        catch (Exception)
        {
            // Do not set caret in the case of error
        }
    }

    private void OnCaretPositionChanged(object sender, EventArgs e)
    {
        CaretPosition = AssociatedObject.TextArea.Caret.Offset;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.ContextMenuOpening -= OnContextMenuOpening;
        AssociatedObject.TextArea.Caret.PositionChanged -= OnCaretPositionChanged;
        AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
    }
}
