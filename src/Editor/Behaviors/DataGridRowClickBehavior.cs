/*
 * Turns a left mouse press on a DataGrid row into a call of the bound command, passing that row's
 * data item. A handler is hooked onto each row as the grid loads it and unhooked as the grid
 * unloads it, so rows the grid discards stop reacting. The grid-level LoadingRow and UnloadingRow
 * subscriptions are added on attach and removed on detach.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Jalmenex.STEditor.Editor.Behaviors
{
    public class DataGridRowClickBehavior : Behavior<DataGrid>
    {
        /// <summary>
        /// Bound from XAML; with no value set the behavior does nothing on clicks.
        /// </summary>
        public static readonly DependencyProperty RowSelectedCommandProperty = DependencyProperty.Register("RowSelectedCommand", typeof(ICommand), typeof(DataGridRowClickBehavior), new PropertyMetadata());

        public ICommand RowSelectedCommand
        {
            get => (ICommand)GetValue(RowSelectedCommandProperty);
            set => SetValue(RowSelectedCommandProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.LoadingRow += OnLoadingRow;
            AssociatedObject.UnloadingRow += OnUnloadingRow;
        }

        private void OnLoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Subscribing per row means the sender in OnMouseDown is the row itself.
            e.Row.MouseLeftButtonDown += OnMouseDown;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (RowSelectedCommand != null)
            {
                // Retrieve the element that triggered the event.
                var element = sender as FrameworkElement;
                // The row's DataContext is the item it displays, which becomes the command
                // parameter.
                if (element != null)
                {
                    // Execute the command with the row that was clicked
                    RowSelectedCommand.Execute(element.DataContext);
                }
            }
        }

        private void OnUnloadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.MouseLeftButtonDown -= OnMouseDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.LoadingRow -= OnLoadingRow;
            AssociatedObject.UnloadingRow -= OnUnloadingRow;
        }
    }
}
