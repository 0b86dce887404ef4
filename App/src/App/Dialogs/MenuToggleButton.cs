/*
 * A toggle button that opens its Menu while checked and unchecks itself when that menu closes. The
 * Menu property callback moves the Closed subscription from the old menu to the new one. The
 * checked and unchecked overrides drive IsOpen, so the button state and menu visibility stay in
 * step whichever side changes first.
 */
namespace App.Dialogs
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public sealed class MenuToggleButton : ToggleButton
    {
        #region Menu

        public static readonly DependencyProperty MenuProperty = DependencyProperty.Register(ResourceStrings.ljz(-98620873), typeof(ContextMenu), typeof(MenuToggleButton), new PropertyMetadata(new PropertyChangedCallback(OnMenuChanged)));

        public ContextMenu Menu
        {
            get { return (ContextMenu)GetValue(MenuProperty); }
            set { SetValue(MenuProperty, value); }
        }

        private static void OnMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (MenuToggleButton)d;
            @this.UpdateMenu(e.OldValue as ContextMenu, e.NewValue as ContextMenu);
        }

        private void UpdateMenu(ContextMenu oldMenu, ContextMenu newMenu)
        {
            // Unsubscribing the old menu keeps a replaced menu from unchecking this button when it
            // closes later.
            if (oldMenu != null)
                oldMenu.Closed -= OnMenuClosed;

            if (newMenu != null)
            {
                newMenu.Closed += OnMenuClosed;

                // An existing PlacementTarget is kept; only a menu without one is anchored to this
                // button.
                if (newMenu.PlacementTarget == null)
                    newMenu.PlacementTarget = this;
            }
        }

        #endregion

        #region Events

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);

            if (Menu != null)
                Menu.IsOpen = true;
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);

            if (Menu != null)
                Menu.IsOpen = false;
        }

        private void OnMenuClosed(object sender, RoutedEventArgs e)
        {
            // Closing the menu by clicking elsewhere or picking an item resets the button; the
            // OnUnchecked that follows sets IsOpen false on a menu already closed.
            IsChecked = false;
        }

        #endregion
    }
}
