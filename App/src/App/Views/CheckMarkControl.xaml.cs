/*
 * Clickable check mark whose DataContext carries its integer index. A click raises
 * CheckMarkControlClicked with that index wrapped in a SelectionMenu.ItemSelectedEventArgs. Fill
 * is a dependency property holding a brush that defaults to silver.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using cytaRia;

namespace App.Views
{
    public sealed partial class CheckMarkControl : UserControl
    {
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register(ResourceStrings4.GetString(-194527266), typeof(Brush), typeof(CheckMarkControl), new PropertyMetadata(Brushes.Silver));

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public CheckMarkControl()
        {
            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // NaN width and height let WPF size the control automatically at run time, while
                // the designer keeps the size given in XAML.
                Width = double.NaN;
                Height = double.NaN;
            }
        }

        public int GetCheckMarkIndex()
        {
            // Unboxes DataContext, so it must hold a boxed int; a null context throws
            // NullReferenceException and any other type throws InvalidCastException.
            return (int)DataContext;
        }

        public event EventHandler<SelectionMenu.ItemSelectedEventArgs> CheckMarkControlClicked;

        /// <summary>
        /// Handles the button Click event.
        /// </summary>
        /// <param name="p_sender">The p_sender.</param>
        /// <param name="p_e">The p_e.</param>
        private void checkMark_button__Click(object p_sender, RoutedEventArgs p_e)
        {
            DelegateHelper.RaiseEvent<SelectionMenu.ItemSelectedEventArgs>(this, CheckMarkControlClicked,
                new SelectionMenu.ItemSelectedEventArgs(GetCheckMarkIndex()));
        }
    }
}
