/*
 * Binds a templated border's background to an enclosing element once the control is loaded. It
 * also exposes Menu and Popup as dependency properties for templates and bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace App.Views
{
    public sealed class MenuPopupControl : ContentControl
    {
        public MenuPopupControl()
        {
            Loaded += OnLoaded;
        }
        /// <summary>
        /// Registered without metadata, so the default is null and there is no change callback.
        /// This class itself never reads Menu or Popup.
        /// </summary>
        public static readonly DependencyProperty MenuProperty = DependencyProperty.Register("Menu", typeof(ContextMenu), typeof(MenuPopupControl));
        public ContextMenu Menu
        {
            get { return (ContextMenu)GetValue(MenuProperty); }
            set { SetValue(MenuProperty, value); }
        }

        public static readonly DependencyProperty PopupProperty = DependencyProperty.Register("Popup", typeof(Popup), typeof(MenuPopupControl));
        public Popup Popup
        {
            get { return (Popup)GetValue(PopupProperty); }
            set { SetValue(PopupProperty, value); }
        }
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Without a template or a PART_Border element in it, loading does nothing.
            if (Template != null)
            {
                Border border = null;
                if ((border = Template.FindName("PART_Border", this) as Border) != null)
                {
                    var bind = new Binding("Background");
                    // The ancestor search starts above the border. Directly inside a Button it
                    // takes the nearest Border's background; anywhere else it takes the nearest
                    // ButtonBase's.
                    if (Parent is Button)
                    {
                        bind.RelativeSource = new RelativeSource
                        {
                            Mode = RelativeSourceMode.FindAncestor,
                            AncestorType = typeof(Border),
                        };
                    }
                    else
                    {
                        bind.RelativeSource = new RelativeSource
                        {
                            Mode = RelativeSourceMode.FindAncestor,
                            AncestorType = typeof(ButtonBase),
                        };
                    }
                    // Loaded can fire more than once, and each call replaces the earlier binding
                    // on the property rather than adding one.
                    border.SetBinding(Border.BackgroundProperty, bind);
                }
            }
        }
    }
}
