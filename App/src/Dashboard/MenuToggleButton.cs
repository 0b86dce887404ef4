/*
 * Keeps a toggle button's checked state in step with an attached context menu. Checking the button
 * opens the menu, unchecking closes it, and a menu closing by any route unchecks the button. Each
 * change to the Menu property moves the Closed subscription from the old menu to the new one.
 */
namespace Dashboard
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Threading;

    public sealed class MenuToggleButton : ToggleButton
    {
        /// <summary>
        /// The change callback does the event wiring, so assigning Menu through SetValue, XAML or a
        /// binding all subscribe the Closed handler.
        /// </summary>
        public static readonly DependencyProperty MenuProperty = DependencyProperty.Register(ResourceStrings4.GetString(1838836405), typeof(ContextMenu), typeof(MenuToggleButton), new PropertyMetadata(new PropertyChangedCallback(OnMenuChanged)));

        /// <summary>
        /// Unhooking the old menu stops a replaced menu from unchecking this button when it closes
        /// later; either menu may be null.
        /// </summary>
        private void ReplaceMenu(ContextMenu oldMenu, ContextMenu newMenu)
        {
            if (oldMenu != null)
            {
                oldMenu.Closed -= new RoutedEventHandler(this.OnMenuClosed);
            }
            if (newMenu != null)
            {
                newMenu.Closed += new RoutedEventHandler(this.OnMenuClosed);
            }
        }

        private void OnMenuClosed(object sender, RoutedEventArgs e)
        {
            // Going from true to false raises OnUnchecked, which sets IsOpen false on a menu that
            // is already closing.
            this.IsChecked = new Nullable<bool>(false);
        }

        private static void OnMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MenuToggleButton button = (MenuToggleButton)d;
            button.ReplaceMenu(e.OldValue as ContextMenu, e.NewValue as ContextMenu);
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            // With no menu set, the button toggles like a plain ToggleButton.
            if (this.Menu != null)
            {
                this.Menu.IsOpen = true;
            }
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            if (this.Menu != null)
            {
                this.Menu.IsOpen = false;
            }
        }

        public ContextMenu Menu
        {
            get
            {
                return (ContextMenu)this.GetValue(MenuProperty);
            }
            set
            {
                this.SetValue(MenuProperty, value);
            }
        }
    }
}
