using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using StParser;

namespace Jalmenex.STEditor.Editor.Errors;

/// <summary>
/// Draws a red zig-zag under every error range that overlaps the visible lines; it sits on the
/// selection layer so it is repainted when that layer is invalidated.
/// </summary>
public class ErrorRenderer : IBackgroundRenderer
{
   private class ErrorSegment : TextSegment
   {
      public ErrorSegment(int offset, int length)
      {
         StartOffset = offset;
         Length = length;
      }
   }

   private class SortHelper : IComparer<TextSegment>
   {
      public int Compare(TextSegment x, TextSegment y)
      {
         if (x == null || y == null) return 0;

         // Equal starts are ordered by end, so after sorting the longest of several segments
         // sharing a start comes last.
         if (x.StartOffset == y.StartOffset) return x.EndOffset - y.EndOffset;

         return x.StartOffset - y.StartOffset;
      }
   }

   private readonly TextSegmentCollection<TextSegment> _errorSegments;
   /// <summary>
   /// Starts empty rather than null so Draw and callers never meet a null collection.
   /// </summary>
   private IReadOnlyCollection<ProgramError> _errors = new List<ProgramError>(0);

   public ErrorRenderer(TextDocument document)
   {
      // A missing document is replaced by an empty one so the segment collection can still be
      // built.
      _errorSegments = new TextSegmentCollection<TextSegment>(document ?? new TextDocument());
   }

   public IReadOnlyCollection<ProgramError> Errors
   {
      get => _errors;
      set
      {
         _errors = value;

         // Old segments are dropped first; setting Errors replaces the whole set, it never adds to
         // it.
         _errorSegments.Clear();

         // Errors with a line of zero or less have no place in the text and get no underline.
         var errorSegments = _errors
            .Where(e => e.Line > 0)
            .Select(e => new ErrorSegment(e.Offset, e.Length));
         foreach (var errorSegment in errorSegments)
            _errorSegments.Add(errorSegment);
      }
   }

   public KnownLayer Layer => KnownLayer.Selection;

   public void Draw(TextView textView, DrawingContext drawingContext)
   {
      if (textView.VisualLines == null ||
          !textView.VisualLines.Any())
      {
         return;
      }

      // Only segments overlapping the span from the first to the last visible line are drawn,
      // which keeps painting cost tied to the view, not the file.
      var start = textView.VisualLines.First().FirstDocumentLine.Offset;
      var end = textView.VisualLines.Last().LastDocumentLine.EndOffset;
      // Merging first stops overlapping errors from drawing two zig-zags over the same text.
      var highlightRects = MergeIntervals(_errorSegments.FindOverlappingSegments(start, end).ToArray()).SelectMany(s => BackgroundGeometryBuilder.GetRectsForSegment(textView, s))
         .ToArray();

      foreach (var highlightRect in highlightRects)
         HightlightLineWithUnderline(highlightRect, drawingContext);
    }

   /// <summary>
   /// Highlights the bottom edge of a rect with a zig-zag line in the style which is usually
   /// used to indicate spelling errors.
   /// </summary>
   private void HightlightLineWithUnderline(Rect r, DrawingContext drawingContext)
   {
      Point bottomLeft = r.BottomLeft;
      Point bottomRight = r.BottomRight;
      var brush = new SolidColorBrush(Colors.Red);
      brush.Freeze();

      // Each step moves 2.5 units right and alternates between the baseline and 2.5 units above
      // it.
      double offset = 2.5;

      // At least 4 points so even a very short error shows a visible zig-zag; a 10-unit rect gives
      // 10 / 2.5 + 1 = 5 points.
      int count = Math.Max((int) ((bottomRight.X - bottomLeft.X) / offset) + 1, 4);

      StreamGeometry geometry = new StreamGeometry();

      using (StreamGeometryContext ctx = geometry.Open())
      {
         ctx.BeginFigure(bottomLeft, false, false);
         ctx.PolyLineTo(CreatePoints(bottomLeft, offset, count).ToArray(), true, false);
      }

      geometry.Freeze();

      var pen = new Pen(brush, 1);
      pen.Freeze();

      drawingContext.DrawGeometry(Brushes.Transparent, pen, geometry);
   }

   private IEnumerable<TextSegment> MergeIntervals(TextSegment[] arr)
   {
      // First, sort  the intervals in increasing order of
      // start time
      if (arr.Length == 0)
         return Enumerable.Empty<TextSegment>();
      // Sorting in place reorders the array passed in; merging relies on segments ordered by
      // start.
      Array.Sort(arr, new SortHelper());

      // Create an empty stack of intervals
      Stack<TextSegment> s = new Stack<TextSegment>();

      // push the 1st interval
      s.Push(arr[0]);

      // start from the next interval and
      // merge if necessary
      for (int i = 1; i < arr.Length; i++)
      {
         // get interval from stack top
         TextSegment top = s.Peek();

         // check if the 'stack top' and 
         // next interval overlap
         if (top.EndOffset < arr[i].StartOffset)
            // if not, add the next interval
            // to the stack
            s.Push(arr[i]);

         // update the ending time of top
         else if (top.EndOffset < arr[i].EndOffset)
         {
            // The widened top is a new segment, so the ones the renderer's collection holds keep
            // their range.
            s.Pop();
            s.Push(new TextSegment { StartOffset = top.StartOffset, EndOffset = arr[i].EndOffset });
         }
      }

      // The stack yields the merged segments in reverse order, which is fine because each is drawn
      // on its own.
      return s;
   }

   internal static IEnumerable<Point> CreatePoints(Point start, double offset, int count)
   {
      for (int i = 0; i < count; i++)
         yield return new Point(start.X + (i * offset), start.Y - (((i + 1) % 2 == 0) ? offset : 0));
   }
}
