/*
 * A toggle button that drives an attached context menu. Checking opens the menu and unchecking
 * closes it. When the menu closes by itself, for example from an outside click or item choice, the
 * button is unchecked, keeping both states in step.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;



namespace dorvoVio
{
    public class MenuButton : ToggleButton
    {
        public static readonly DependencyProperty MenuProperty =
            DependencyProperty.Register("Menu", typeof(ContextMenu), typeof(MenuButton), new PropertyMetadata(OnMenuPropertyChanged));

        public ContextMenu Menu
        {
            get => (ContextMenu) GetValue(MenuProperty);
            set => SetValue(MenuProperty, value);
        }



        static void OnMenuPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var control = (MenuButton) source;
            control.OnMenuPropertyChanged(args.OldValue as ContextMenu, args.NewValue as ContextMenu);
        }

        /// <summary>
        /// Moves the Closed subscription from the old menu to the new one, so a replaced menu can
        /// no longer uncheck this button.
        /// </summary>
        void OnMenuPropertyChanged(ContextMenu oldValue, ContextMenu newValue)
        {
            if (oldValue != null)
            {
                oldValue.Closed -= OnMenuClosed;
            }

            if (newValue != null)
            {
                newValue.Closed += OnMenuClosed;
            }
        }



        public MenuButton()
        {
            // Keeps the button out of keyboard tab order.
            IsTabStop = false;
        }



        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);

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



        void OnMenuClosed(object sender, RoutedEventArgs args)
        {
            // This raises OnUnchecked, which then sets IsOpen to false on a menu that is already
            // closed.
            IsChecked = false;
        }
    }
}
