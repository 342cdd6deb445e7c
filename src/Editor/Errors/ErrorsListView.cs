/*
 * Code-behind for the errors list control; its constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Document;
using StParser;

namespace Jalmenex.STEditor.Editor.Errors
{
    /// <summary>
    /// Interaction logic for ErrorsListView.xaml
    /// </summary>
    public partial class ErrorsListView : UserControl
    {
        public ErrorsListView()
        {
            InitializeComponent();
        }
    }
}
