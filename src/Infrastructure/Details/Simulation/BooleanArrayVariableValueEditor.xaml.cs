/*
 * Modal dialog for editing the elements of a boolean array. Once its native handle exists it
 * clears the minimize and maximize style bits, and once its table loads it fixes its width to the
 * summed column widths plus 40. ApplyClick closes it with a true dialog result.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Linq;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation;

public partial class BooleanArrayVariableValueEditor : Window
{
    private const int GWL_STYLE = -16;
    private const int WS_MAXIMIZEBOX = 0x10000;
    private const int WS_MINIMIZEBOX = 0x20000;

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(nint hWnd, int nIndex);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(nint hWnd, int nIndex, int dwNewLong);

    private void Window_SourceInitialized(object sender, System.EventArgs e)
    {
        if (sender == null)
        {
            return;
        }

        // The window handle exists only from SourceInitialized on, so the style change must happen
        // here rather than in the constructor. Clearing both bits removes the two title-bar
        // buttons.
        nint hwnd = new WindowInteropHelper((Window)sender).Handle;
        int value = GetWindowLong(hwnd, GWL_STYLE);
        SetWindowLong(hwnd, GWL_STYLE, value & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
    }

    public BooleanArrayVariableValueEditor()
    {
        InitializeComponent();

        MainTable.Loaded += (s, e) => UpdateWindowWidth();
        SourceInitialized += Window_SourceInitialized;
    }

    private void ApplyClick(object sender, RoutedEventArgs e) => DialogResult = true;
    private void UpdateWindowWidth()
    {
        var gridView = (GridView)MainTable.View;
        double totalWidth = gridView.Columns.Sum(column => column.ActualWidth) + 40;
        Width = MinWidth = MaxWidth = totalWidth;
    }
}
