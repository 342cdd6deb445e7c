/*
 * Modal dialog for editing array variable values in a table. Once its native handle exists it
 * removes its minimize and maximize buttons, and once its table loads it fixes its width to fit
 * the columns. Typed characters that match a caller-given regex are rejected, and ApplyClick
 * closes it with a true dialog result.
 */
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Linq;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation;

public partial class ArrayVariableValueEditor : Window
{
    private readonly Regex _inputRegex;

    private const int GWL_STYLE = -16;
    private const int WS_MAXIMIZEBOX = 0x10000;
    private const int WS_MINIMIZEBOX = 0x20000;

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(nint hWnd, int nIndex);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(nint hWnd, int nIndex, int dwNewLong);

    public ArrayVariableValueEditor(string inputPattern)
    {
        InitializeComponent();

        MainTable.Loaded += (s, e) => UpdateWindowWidth();
        SourceInitialized += Window_SourceInitialized;
        _inputRegex = new Regex(inputPattern);
    }

    protected ArrayVariableValueEditor()
    {
        // This constructor builds no XAML content. An empty pattern matches every string, so
        // NumberValidationTextBox would mark every typed character handled and block it.
        _inputRegex = new Regex("");
    }

    private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
    {
        e.Handled = _inputRegex.IsMatch(e.Text);
    }

    private void ApplyClick(object sender, RoutedEventArgs e) => DialogResult = true;

    private void UpdateWindowWidth()
    {
        var gridView = (GridView)MainTable.View;
        // Example: columns of 120 and 80 give 200 plus 40, so 240. Setting MinWidth and MaxWidth
        // to that same value stops the user from resizing the window.
        double totalWidth = gridView.Columns.Sum(column => column.ActualWidth) + 40;
        Width = MinWidth = MaxWidth = totalWidth;
    }

    private void Window_SourceInitialized(object sender, System.EventArgs e)
    {
        if (sender == null)
        {
            return;
        }

        
        nint hwnd = new WindowInteropHelper((Window)sender).Handle;
        int value = GetWindowLong(hwnd, GWL_STYLE);
        SetWindowLong(hwnd, GWL_STYLE, value & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
    }
}
