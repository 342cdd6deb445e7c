/*
 * User control that shows a variable inline in the editor text.
 */
using System.Windows.Controls;

namespace Jalmenex.STEditor.Infrastructure.Details.Simulation;

public partial class VariableLineElement : UserControl
{
    public VariableLineElement()
    {
        InitializeComponent();
    }
}
