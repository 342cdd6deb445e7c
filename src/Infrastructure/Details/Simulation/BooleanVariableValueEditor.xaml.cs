/*
 * Modal dialog for editing a single boolean value; ApplyClick closes it with a true dialog result.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation;

public partial class BooleanVariableValueEditor : Window
{
    public BooleanVariableValueEditor()
    {
        InitializeComponent();
    }
    private void ApplyClick(object sender, RoutedEventArgs e) => DialogResult = true;
}
