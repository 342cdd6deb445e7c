/*
 * Wraps an EditorView, exposes it through GetEditorView, and drops its data context when unloaded.
 */
using System.Windows;
using System.Windows.Controls;
using Jalmenex.STEditor.Infrastructure.Adapters;

namespace Jalmenex.STEditor.Infrastructure.Details
{
  public partial class HostedEditorView : IHostedEditorView
  {
    public HostedEditorView()
    {
      InitializeComponent();
      Unloaded += OnUnloaded;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      // Releases the view model binding once the view leaves the visual tree.
      DataContext = null;
    }

    public IEditorView GetEditorView() => EditorView;
  }
}
