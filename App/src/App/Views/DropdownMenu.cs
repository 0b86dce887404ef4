/*
 * A user control that pairs a toggle button with a popup menu whose check boxes change plot series
 * visibility. Connect stores the hover area, toggle and popup as they are built from markup, and
 * it hooks MouseLeave on all three to one handler. That handler closes the menu only once the
 * pointer is over none of them. The three check boxes share OnOptionClick, which applies the
 * visibility state held in the DataContext.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;

namespace App.Views
{
    public sealed class DropdownMenu : UserControl, IComponentConnector
    {
        internal Rectangle hoverArea;

        internal ToggleButton toggleButton;

        internal Popup menuPopup;

        private bool contentLoaded;

        public DropdownMenu()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Does nothing unless DataContext is a PlotVisibilityState, which includes when it is
        /// null. The check boxes are expected to have already updated that state through bindings
        /// before ApplySeriesVisibility runs.
        /// </summary>
        private void OnOptionClick(object sender, RoutedEventArgs e)
        {
            PlotVisibilityState state = this.DataContext as PlotVisibilityState;
            if (state == null)
            {
                return;
            }
            state.ApplySeriesVisibility();
        }

        /// <summary>
        /// MouseLeave fires when the pointer moves from one of the three elements to another, such
        /// as from the toggle into the popup. Checking all three keeps the menu open during that
        /// move and closes it only when the pointer has left the whole group.
        /// </summary>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (this.menuPopup.IsMouseOver || this.hoverArea.IsMouseOver || this.toggleButton.IsMouseOver)
            {
                return;
            }
            this.menuPopup.IsOpen = false;
            // Unchecks the toggle so its state matches the closed popup. Otherwise the next click
            // would uncheck it without reopening the menu.
            this.toggleButton.IsChecked = new bool?(false);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-194596214), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.hoverArea = (Rectangle)target;
                    this.hoverArea.MouseLeave += new MouseEventHandler(this.OnMouseLeave);
                    return;
                case 2:
                    this.toggleButton = (ToggleButton)target;
                    this.toggleButton.MouseLeave += new MouseEventHandler(this.OnMouseLeave);
                    return;
                case 3:
                    this.menuPopup = (Popup)target;
                    this.menuPopup.MouseLeave += new MouseEventHandler(this.OnMouseLeave);
                    return;
                case 4:
                    ((CheckBox)target).Click += new RoutedEventHandler(this.OnOptionClick);
                    return;
                case 5:
                    ((CheckBox)target).Click += new RoutedEventHandler(this.OnOptionClick);
                    return;
                case 6:
                    ((CheckBox)target).Click += new RoutedEventHandler(this.OnOptionClick);
                    return;
                // Ids not listed above only set contentLoaded.
                default:
                    this.contentLoaded = true;
                    return;
            }
        }
    }
}
