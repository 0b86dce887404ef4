/*
 * Hosts content next to a ContextMenu held in a dependency property. Its loaded handler binds a
 * named border in the applied template to the Color property of an ancestor element, and which
 * ancestor it uses depends on the parent's type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace App.Dialogs
{
	public sealed class MenuHost : ContentControl
    {
        public static readonly DependencyProperty MenuProperty =
            DependencyProperty.Register("Menu", typeof(ContextMenu), typeof(MenuHost));

        public ContextMenu Menu
        {
            get { return (ContextMenu)GetValue(MenuProperty); }
            set { SetValue(MenuProperty, value); }
        }

        void MenuHost_Loaded(Object sender, RoutedEventArgs args)
        {
            if (Template != null)
            {
                // FindName can only resolve parts once the template is applied. If no
                // "skeletonBorder" part exists, the background stays unbound.
                var skeletonBorder = Template.FindName("skeletonBorder", this) as Border;
                if (skeletonBorder != null)
                {
                    var binding = new Binding { Path = new PropertyPath("Color") };
                    // When the direct Parent is a Button, the search finds the nearest Border
                    // ancestor; otherwise it finds the nearest ButtonBase. "Color" is read from
                    // whichever element that finds.
                    binding.RelativeSource = Parent is Button?
                        new RelativeSource { Mode = RelativeSourceMode.FindAncestor,
                            AncestorType = typeof(Border) }:
                        new RelativeSource { Mode = RelativeSourceMode.FindAncestor,
                            AncestorType = typeof(System.Windows.Controls.Primitives.ButtonBase) };
                    skeletonBorder.SetBinding(Border.BackgroundProperty, binding);
                }
            }
        }
    }
}
