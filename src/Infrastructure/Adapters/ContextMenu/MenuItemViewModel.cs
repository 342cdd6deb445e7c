using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Jalmenex.STEditor.Infrastructure.Adapters.ContextMenu;

/// <summary>
/// ViewModel для действия меню.
/// </summary>
public class MenuItemViewModel : ObservableRecipient
{
    /// <summary>
    /// A null children list becomes an empty collection, so bindings never see a null Children.
    /// </summary>
    internal MenuItemViewModel(Action menuCommand, object header,
        IEnumerable<MenuItemViewModel> children = null,
        Image image = null)
    {
        Header = header;
        Children = new ObservableCollection<MenuItemViewModel>(children ?? Enumerable.Empty<MenuItemViewModel>());
        Image = image;
        // The action is wrapped without a CanExecute check, so the item is always enabled.
        Command = new RelayCommand(menuCommand);
    }

    /// <summary>
    /// Текст заголовка элемента меню.
    /// Может быть равен "-" для разделителя.
    /// </summary>
    public object Header { get; }

    /// <summary>
    /// Дочерние элементы меню.
    /// </summary>
    public ObservableCollection<MenuItemViewModel> Children { get; }

    /// <summary>
    /// Команда меню.
    /// </summary>
    public ICommand Command { get; }

    /// <summary>
    /// Optional icon; it stays null when none is given.
    /// </summary>
    public Image Image { get; }

    /// <summary>
    ///     Создать разделитель
    /// </summary>
    public static MenuItemViewModel AsSeparator() => new(() => { }, "-");
}
