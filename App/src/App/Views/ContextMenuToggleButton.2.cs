using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace App.Views
{
    /// <summary>
    /// A toggle button whose checked state opens and closes Menu, and which unchecks itself when
    /// the menu closes.
    /// </summary>
    public sealed class ContextMenuToggleButton : ToggleButton
    {
        public ContextMenuToggleButton()
        {
            IsTabStop = false;
        }

        public static readonly DependencyProperty MenuProperty =
            DependencyProperty.Register(StringTable.pxg(1110997888), typeof(ContextMenu), typeof(ContextMenuToggleButton), new PropertyMetadata(OnMenuPropertyChanged));

        public ContextMenu Menu
        {
            get { return (ContextMenu)GetValue(MenuProperty); }
            set { SetValue(MenuProperty, value); }
        }

        private static void OnMenuPropertyChanged(DependencyObject a, DependencyPropertyChangedEventArgs b)
        {
            ((ContextMenuToggleButton)a).OnMenuChanged(b.OldValue as ContextMenu, b.NewValue as ContextMenu);
        }

        /// <summary>
        /// The Closed handler moves from the old menu to the new one, so a replaced menu no longer
        /// unchecks this button.
        /// </summary>
        private void OnMenuChanged(ContextMenu a, ContextMenu b)
        {
            if (a != null)
            {
                a.Closed -= OnMenuClosed;
            }
            if (b != null)
            {
                b.Closed += OnMenuClosed;

                // An existing placement target is kept; otherwise the menu opens next to this
                // button.
                if (b.PlacementTarget == null)
                {
                    b.PlacementTarget = this;
                }
            }
        }

        protected override void OnChecked(System.Windows.RoutedEventArgs a)
        {
            base.OnChecked(a);

            if (Menu != null)
            {
                Menu.IsOpen = true;
            }
        }

        protected override void OnUnchecked(System.Windows.RoutedEventArgs a)
        {
            base.OnUnchecked(a);

            if (Menu != null)
            {
                Menu.IsOpen = false;
            }
        }

        /// <summary>
        /// Keeps the button in step when the menu is closed by clicking elsewhere or picking an
        /// item.
        /// </summary>
        private void OnMenuClosed(object a, RoutedEventArgs b)
        {
            IsChecked = false;
        }
    }
}
