/*
 * Shared base for AvalonEdit element generators that replace tagged text in the simulation view
 * with inline variable controls. Subclasses supply the tag regex and the view models. The base
 * finds the next regex match on the current visual line, builds a VariableLineElement bound to a
 * view model and places a pop-up value editor beside a clicked control. It also keeps every
 * control under its variable key, so that a width change on one view model resizes all of that
 * variable's copies.
 */
using ICSharpCode.AvalonEdit.Rendering;
using System.Collections.Generic;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
using System.Text.RegularExpressions;
using System.Windows;
using System.ComponentModel;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation.ElementGenerators;

internal abstract class BaseLineElementGenerator : VisualLineElementGenerator
{
    internal abstract Regex ElementRegex { get; }
    public abstract void AddVariableViewModels(IEnumerable<BaseVariableViewModel> viewModels);

    public abstract void ClearVariableViewModels();

    protected Match FindMatch(int startOffset)
    {
        // The search runs from startOffset to the end of the visual line's last document line, so
        // a match never reaches into the next visual line.
        int endOffset = CurrentContext.VisualLine.LastDocumentLine.EndOffset;
        string relevantText = CurrentContext.Document.GetText(startOffset, endOffset - startOffset);
        return ElementRegex.Match(relevantText);
    }

    public override int GetFirstInterestedOffset(int startOffset)
    {
        Match m = FindMatch(startOffset);
        // Returns the document offset where the match starts, or -1 to tell AvalonEdit this
        // generator wants nothing more on the line.
        return m.Success ? startOffset + m.Index : -1;
    }

    protected static VariableLineElement CreateInlineElement(BaseVariableViewModel viewModel)
    {
        return new VariableLineElement
        {
            DataContext = viewModel,
            Width = viewModel.Width
        };
    }

    protected static void SetValueEditorPosition(Window editor, VariableLineElement control, double editorWidth, double editorHeight)
    {
        Point absolutePosition = control.PointToScreen(new Point(0, 0));
        var source = PresentationSource.FromVisual(control);
        if (source?.CompositionTarget == null)
        {
            return;
        }
        double screenWidth = SystemParameters.WorkArea.Width;
        double screenHeight = SystemParameters.WorkArea.Height;

        double widthDpiModifier = source.CompositionTarget.TransformToDevice.M11;
        double heightDpiModifier = source.CompositionTarget.TransformToDevice.M22;

        // PointToScreen gives device pixels, and dividing by the device transform converts them to
        // WPF units. Example: at 150% scaling, X 300 becomes 200, and a 40-wide control puts the
        // middle at 220. A 200-wide editor then gets Left 120, unless 320 exceeds the work area
        // width; in that case the editor sits flush with the right edge.
        double absoluteMiddleX = absolutePosition.X / widthDpiModifier + control.Width / 2;
        double absoluteMiddleY = absolutePosition.Y / heightDpiModifier + control.Height / 2;

        editor.Left = absoluteMiddleX + editorWidth / 2 <= screenWidth ?
                                absoluteMiddleX - editorWidth / 2 :
                                screenWidth - editorWidth;

        editor.Top = absoluteMiddleY + editorHeight / 2 <= screenHeight ?
                                absoluteMiddleY - editorHeight / 2 :
                                screenHeight - editorHeight;
    }

    /// <summary>
    /// Saves the id of variable with it's corresponding hosting control
    /// </summary>
    protected readonly Dictionary<string, List<VariableLineElement>> Controls = new();
    protected void AddControl(VariableLineElement control, BaseVariableViewModel viewModel)
    {
        if (Controls.TryGetValue(viewModel.VariableUniqueAttribute, out List<VariableLineElement> existingControl))
        {
            existingControl.Add(control);
        }
        else
        {
            Controls[viewModel.VariableUniqueAttribute] = new List<VariableLineElement> { control };
        }
    }

    protected void UpdateControlsWidth(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(BaseVariableViewModel.Width) ||
            sender is not BaseVariableViewModel viewModel ||
            !Controls.TryGetValue(viewModel.VariableUniqueAttribute, out List<VariableLineElement>? allSameControls)
            )
        {
            return;
        }

        foreach (var control in allSameControls)
        {
            control.Width = viewModel.Width;
        }
    }
}
