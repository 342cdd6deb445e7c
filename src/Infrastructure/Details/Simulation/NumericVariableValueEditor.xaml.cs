/*
 * Modal dialog for entering a numeric value. Typed characters that match the caller-given regex
 * are marked handled and so are not inserted, and ApplyClick closes it with a true dialog result.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation;

public partial class NumericVariableValueEditor : Window
{
    private readonly Regex _inputRegex;
    public NumericVariableValueEditor(string inputPattern)
    {
        InitializeComponent();
        _inputRegex = new Regex(inputPattern);
    }
    protected NumericVariableValueEditor()
    {
        _inputRegex = new Regex("");
    }
    private void ApplyClick(object sender, RoutedEventArgs e) => DialogResult = true;
    private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
    {
        e.Handled = _inputRegex.IsMatch(e.Text);
    }
}
