/*
 * Holds a pending text selection for an AvalonEdit editor and applies it the next time the editor
 * gets keyboard focus. SelectionPosition is a start and end pair that compares by value and
 * converts to and from a tuple. Setting TextSelection runs the coerce callback, which hooks a
 * one-shot focus handler on the attached editor. That handler unhooks itself, finds the editor's
 * TextSelectionBehavior through Interaction.GetBehaviors and puts the stored range into the text
 * area's selection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using Microsoft.Xaml.Behaviors;

namespace Jalmenex.STEditor.Editor.Behaviors;

public struct SelectionPosition
{
    public TextViewPosition Start { get; }
    public TextViewPosition End { get; }

    public SelectionPosition(TextViewPosition start, TextViewPosition end)
    {
        Start = start;
        End = end;
    }

    public override bool Equals(object obj)
    {
        return obj is SelectionPosition position &&
        Start.Equals(position.Start) &&
        End.Equals(position.End);
    }

    /// <summary>
    /// Combines both endpoints, so two selections that Equals treats as equal also hash equally.
    /// </summary>
    public override int GetHashCode()
    {
        var hashCode = 1075529825;
        hashCode = hashCode * -1521134295 + Start.GetHashCode();
        hashCode = hashCode * -1521134295 + End.GetHashCode();
        return hashCode;
    }

    public void Deconstruct(out TextViewPosition start, out TextViewPosition end)
    {
        start = Start;
        end = End;
    }

    public static implicit operator (TextViewPosition, TextViewPosition)(SelectionPosition value)
    {
       return (value.Start, value.End);
    }

    /// <summary>
    /// Lets a (start, end) tuple be assigned directly where a SelectionPosition is expected.
    /// </summary>
    public static implicit operator SelectionPosition((TextViewPosition, TextViewPosition) value)
    {
       return new SelectionPosition(value.Item1, value.Item2);
    }
}

public class TextSelectionBehavior : Behavior<TextEditor>
{
    public static readonly DependencyProperty TextSelectionProperty = DependencyProperty.Register(
        nameof(TextSelection), typeof(SelectionPosition), typeof(TextSelectionBehavior),
        new PropertyMetadata(default(SelectionPosition), null, OnTextSelectionChanged)
    );

    public SelectionPosition TextSelection
    {
        get => (SelectionPosition)GetValue(TextSelectionProperty);
        set => SetValue(TextSelectionProperty, value);
    }
    
    /// <summary>
    /// Registered as a coerce callback, so it runs whenever a value is set, and it only schedules
    /// the selection instead of changing the value.
    /// </summary>
    private static object OnTextSelectionChanged(DependencyObject d, object baseValue)
    {
        var self = (TextSelectionBehavior)d;
        
        // Before the behavior is attached there is no editor, so the value is stored but no focus
        // handler is hooked.
        if (self.AssociatedObject is not null)
        {
            self.AssociatedObject.GotKeyboardFocus += OnTextAreaGotKeyboardFocus;
        }
        
        return baseValue;
    }
    
    private static void OnTextAreaGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        var self = (TextEditor)sender;
        // Unhooked first so each subscription applies the selection only once.
        self.GotKeyboardFocus -= OnTextAreaGotKeyboardFocus;

        (TextViewPosition begin, TextViewPosition end) = Interaction
            .GetBehaviors(self)
            .OfType<TextSelectionBehavior>()
            .First()
            .TextSelection;
        
        if (begin.Line == 0) return;
        
        self.TextArea.Selection = self.TextArea.Selection.StartSelectionOrSetEndpoint(begin, end);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
    }
}
