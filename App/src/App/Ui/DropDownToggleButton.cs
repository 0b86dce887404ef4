/*
 * A toggle button that drives a context menu, opening it when checked and closing it when
 * unchecked. A handler on the menu's Closed event unchecks the button, so the two states stay in
 * step however the menu is dismissed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace App.Ui
{
#pragma warning disable 0618, 0612, 0168, 0219, 0414, 0642, 0169
public sealed class DropDownToggleButton : ToggleButton
{
    public static readonly DependencyProperty MenuProperty = DependencyProperty.Register(ResourceStrings4.GetString(-1238153471), typeof(ContextMenu), typeof(DropDownToggleButton), new PropertyMetadata(new PropertyChangedCallback(MenuPropertyChanged)));
    public ContextMenu Menu
    {
        get
        {
            return (ContextMenu) GetValue(MenuProperty);
        }
        
        set
        {
            SetValue(MenuProperty, value);
        }
    }

    private static void MenuPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        DropDownToggleButton button = (DropDownToggleButton) sender;
        button.OnMenuChanged(e.OldValue as ContextMenu, e.NewValue as ContextMenu);
    }

    /// <summary>
    /// Unhooking the old menu stops a replaced menu from still unchecking this button. Either
    /// argument may be null when the menu is first set or cleared.
    /// </summary>
    private void OnMenuChanged(ContextMenu oldMenu, ContextMenu newMenu)
    {
        if (oldMenu != null)
        {
            oldMenu.Closed -= new RoutedEventHandler(this.OnMenuClosed);
        }
        
        if (newMenu != null)
        {
            newMenu.Closed += new RoutedEventHandler(OnMenuClosed);
        }
    }

    protected override void OnChecked(RoutedEventArgs e)
    {
        base.OnChecked(e);
        // With no menu assigned, the button toggles like a plain ToggleButton.
        if (Menu != null)
        {
            Menu.IsOpen = true;
        }
    }

    protected override void OnUnchecked(RoutedEventArgs e)
    {
        base.OnUnchecked(e);
        if (Menu != null)
        {
            Menu.IsOpen = false;
        }
    }

    /// <summary>
    /// Setting IsChecked to false runs OnUnchecked, which sets IsOpen to false on a menu that is
    /// already closing.
    /// </summary>
    private void OnMenuClosed(object sender, RoutedEventArgs e)
    {
        IsChecked = false;
    }
}
#pragma warning restore 0618, 0612, 0168, 0219, 0414, 0642, 0169
}
