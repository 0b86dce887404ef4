/*
 * A toggle button that keeps a context menu in step with its checked state. Checking opens the
 * menu and unchecking closes it, and when the menu closes on its own the button unchecks itself.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;
namespace App.Ui
{
    public sealed class MenuToggleButton : ToggleButton
    {
        public static readonly DependencyProperty MenuProperty = DependencyProperty.Register("iPi Soft Capture 2.3", typeof(ContextMenu), typeof(MenuToggleButton), new PropertyMetadata(new PropertyChangedCallback(OnMenuPropertyChanged)));
        public ContextMenu Menu { get { return (ContextMenu)GetValue(MenuProperty); } set { SetValue(MenuProperty, value); } }
        /// <summary>
        /// Forwards the old and new values, cast to ContextMenu, to the instance handler.
        /// </summary>
        private static void OnMenuPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) { MenuToggleButton button = (MenuToggleButton)sender; button.OnMenuChanged(e.OldValue as ContextMenu, e.NewValue as ContextMenu); }
        private void OnMenuChanged(ContextMenu oldMenu, ContextMenu newMenu)
        {
            // Unhooking the replaced menu stops its later closing from unchecking this button.
            if (oldMenu != null) oldMenu.Closed -= new RoutedEventHandler(OnMenuClosed);
            if (newMenu != null)
            {
                newMenu.Closed += new RoutedEventHandler(OnMenuClosed);
                // Keeps any placement target already set and otherwise anchors the menu to this
                // button.
                if (newMenu.PlacementTarget == null) newMenu.PlacementTarget = this;
            }
        }
        protected override void OnChecked(RoutedEventArgs e) { base.OnChecked(e); if (Menu != null) Menu.IsOpen = true; }
        protected override void OnUnchecked(RoutedEventArgs e) { base.OnUnchecked(e); if (Menu != null) Menu.IsOpen = false; }
        /// <summary>
        /// Setting IsChecked to false runs OnUnchecked.
        /// </summary>
        private void OnMenuClosed(object sender, RoutedEventArgs e) { IsChecked = new Nullable<bool>(false); }
    }
}
