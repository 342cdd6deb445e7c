using ICSharpCode.AvalonEdit.CodeCompletion;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Jalmenex.STEditor.Infrastructure.Details.Snippets
{
    /// <summary>
    /// List of a completion window. Its template comes from themes/Snippets.xaml and holds the
    /// list box PART_ListBox; the items are filtered and selected by the typed text, and Enter, Tab
    /// or a double click asks for the selected item to be inserted.
    /// </summary>
    public class CompletionListExtended : Control
    {
        private readonly ObservableCollection<ICompletionData> _completionData = new();
        private ListBox? _listBox;
        /// <summary>
        /// Kept until the template gives the list box, since the first selection is made before the
        /// window is shown.
        /// </summary>
        private ICompletionData? _selectedItem;

        public IList<ICompletionData> CompletionData => _completionData;

        /// <summary>
        /// When false, the typed text only selects an item and every item stays in the list.
        /// </summary>
        public bool IsFiltering { get; set; } = true;

        public ListBox? ListBox => _listBox;

        public ScrollViewer? ScrollViewer => _listBox is null ? null : FindScrollViewer(_listBox);

        public ICompletionData? SelectedItem => _listBox is null ? _selectedItem : _listBox.SelectedItem as ICompletionData;

        public event EventHandler? InsertionRequested;

        public event SelectionChangedEventHandler? SelectionChanged;

        /// <summary>
        /// The list box shows the default view of the items, so the filter set here applies to it.
        /// </summary>
        private ICollectionView ItemsView => CollectionViewSource.GetDefaultView(_completionData);

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _listBox = GetTemplateChild("PART_ListBox") as ListBox;
            if (_listBox == null)
            {
                return;
            }

            _listBox.SelectionChanged += (_, e) => SelectionChanged?.Invoke(this, e);
            _listBox.MouseDoubleClick += OnListBoxMouseDoubleClick;
            _listBox.ItemsSource = _completionData;
            Select(_selectedItem);
        }

        /// <summary>
        /// Shows the items whose text contains the typed text (when filtering) and selects the
        /// first that starts with it, else the first shown.
        /// </summary>
        public void SelectItem(string text)
        {
            ItemsView.Filter = IsFiltering
                ? item => ((ICompletionData)item).Text.Contains(text, StringComparison.OrdinalIgnoreCase)
                : null;

            var shownItems = ItemsView.Cast<ICompletionData>().ToList();
            Select(shownItems.FirstOrDefault(item => item.Text.StartsWith(text, StringComparison.OrdinalIgnoreCase)) ?? shownItems.FirstOrDefault());
        }

        public void HandleKey(KeyEventArgs e)
        {
            if (_listBox == null)
            {
                return;
            }

            int visibleItemCount = Math.Max(1, (int)(ScrollViewer?.ViewportHeight ?? 1));
            switch (e.Key)
            {
                case Key.Down:
                    e.Handled = true;
                    SelectIndex(_listBox.SelectedIndex + 1);
                    break;
                case Key.Up:
                    e.Handled = true;
                    SelectIndex(_listBox.SelectedIndex - 1);
                    break;
                case Key.PageDown:
                    e.Handled = true;
                    SelectIndex(_listBox.SelectedIndex + visibleItemCount);
                    break;
                case Key.PageUp:
                    e.Handled = true;
                    SelectIndex(_listBox.SelectedIndex - visibleItemCount);
                    break;
                case Key.Home:
                    e.Handled = true;
                    SelectIndex(0);
                    break;
                case Key.End:
                    e.Handled = true;
                    SelectIndex(_listBox.Items.Count - 1);
                    break;
                // Without a selected item the key is left to the editor.
                case Key.Enter or Key.Tab when SelectedItem != null:
                    e.Handled = true;
                    InsertionRequested?.Invoke(this, e);
                    break;
            }
        }

        private void OnListBoxMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double click on an item inserts, not one on the scroll bar.
            if (e.ChangedButton == MouseButton.Left && SelectedItem != null &&
                ItemsControl.ContainerFromElement(_listBox, (DependencyObject)e.OriginalSource) is ListBoxItem)
            {
                e.Handled = true;
                InsertionRequested?.Invoke(this, e);
            }
        }

        private void SelectIndex(int index)
        {
            if (_listBox!.Items.Count > 0)
            {
                Select((ICompletionData)_listBox.Items[Math.Clamp(index, 0, _listBox.Items.Count - 1)]);
            }
        }

        private void Select(ICompletionData? item)
        {
            _selectedItem = item;
            if (_listBox != null)
            {
                _listBox.SelectedItem = item;
                if (item != null)
                {
                    _listBox.ScrollIntoView(item);
                }
            }
        }

        private static ScrollViewer? FindScrollViewer(DependencyObject element)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                if ((child as ScrollViewer ?? FindScrollViewer(child)) is { } scrollViewer)
                {
                    return scrollViewer;
                }
            }

            return null;
        }
    }
}
