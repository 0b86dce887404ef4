/*
 * User control for one timeline clip, with a Title and a context menu. On opening, the menu gets
 * extra items from an optional provider, inserted after a tagged separator; on closing, those
 * items are removed again. Menu commands and clicks on the clip element read the clip from the
 * sender's DataContext. They then raise ClipSelected, or NamedClipSelected with the menu item's
 * string Tag as the operation name. The remove command instead removes the clip from its parent
 * directly, without raising an event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using cytaRia;

namespace App.CameraControls
{
    public sealed partial class TimelineClipControl : UserControl
    {
        public TimelineClipControl()
        {
            InitializeComponent();
        }
        
        #region Title DP

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(TimelineClipControl));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        #endregion Title DP

        #region Context menu           

        /// <summary>
        /// GetSeparator finds the menu's separator by reference equality with this object, so the
        /// menu must contain a Separator whose Tag is exactly this instance, or First throws.
        /// </summary>
        public static readonly object SeparatorTag = new object();

        /// <summary>
        /// Optional, and may be null, in which case the menu shows only its fixed items.
        /// </summary>
        private IContextMenuProvider _contextMenuItemsSource;
        /// <summary>
        /// Backing delegates for the explicitly implemented events, so handlers can be raised from
        /// the menu and click handlers.
        /// </summary>
        private EventHandler<ClipEventArgs> _animationSelectedEventStorage;
        private EventHandler<NamedClipEventArgs> _clipOperationEventStorage;

        public IContextMenuProvider GetMenuProvider()
        {
            return _contextMenuItemsSource;
        }

        public void SetMenuProvider(IContextMenuProvider contextMenuItemsSource)
        {
            _contextMenuItemsSource = contextMenuItemsSource;
        }

        public event EventHandler<ClipEventArgs> ClipSelected
        {
            add { _animationSelectedEventStorage += value; }
            remove { _animationSelectedEventStorage -= value; }
        }

        public event EventHandler<NamedClipEventArgs> NamedClipSelected
        {
            add { _clipOperationEventStorage += value; }
            remove { _clipOperationEventStorage -= value; }
        }

        private void OnAnimationSelected(object sender, RoutedEventArgs e)
        {
            var clip = (evveTix.CharacterAnimation.TimelineClip)((MenuItem)(sender)).DataContext;

            cytaRia.DelegateHelper.RaiseEvent(this, _animationSelectedEventStorage, new ClipEventArgs(clip));
        }

        private void OnLayerRemove(object sender, RoutedEventArgs e)
        {
            var layer = (evveTix.CharacterAnimation.TimelineClip)((MenuItem)(sender)).DataContext;

            // Removal goes through the clip's Parent collection, and no event is raised for it.
            layer.Parent.Remove(layer);
        }

        private void OnContainerClicked(object sender, MouseButtonEventArgs e)
        {
            var layer = (evveTix.CharacterAnimation.TimelineClip)(((ClipItemElement)sender).DataContext);

            cytaRia.DelegateHelper.RaiseEvent(this, _animationSelectedEventStorage, new ClipEventArgs(layer));

            // Marking the event handled stops the mouse press from reaching elements further up
            // the tree.
            e.Handled = true;
        }

        private void OnClipOperation(object sender, RoutedEventArgs e)
        {
            var menuItem = (System.Windows.Controls.MenuItem)sender;
            var clip = (evveTix.CharacterAnimation.TimelineClip)menuItem.DataContext;
            // The Tag must be a non-empty string, or NamedClipEventArgs throws.
            var operation = (string)menuItem.Tag;

            cytaRia.DelegateHelper.RaiseEvent(this, _clipOperationEventStorage, new NamedClipEventArgs(clip, operation));
        }

        private void OnOpenContextMenu(object sender, RoutedEventArgs e)
        {
            var contextMenu = (ContextMenu)sender;
            var custommenuItemsSource = GetMenuProvider();
            var menuItemsEnumerable = custommenuItemsSource != null ? custommenuItemsSource.CreateMenuItems() : null;

            if (menuItemsEnumerable != null)
            {
                // Snapshotting the provider's items into an array means the exact instances
                // inserted here are the ones later removed on close.
                var menuItems = Enumerable.ToArray(menuItemsEnumerable);

                if (menuItems.Length > 0)
                {
                    var separator = GetSeparator(contextMenu);

                    separator.Visibility = Visibility.Visible;

                    // Items go directly after the separator, in the provider's order, because
                    // insertIndex advances after each insert.
                    var insertIndex = contextMenu.Items.IndexOf(separator) + 1;

                    foreach (var menuItem in menuItems)
                    {
                        contextMenu.Items.Insert(insertIndex++, menuItem);
                    }

                    // Tag records the inserted items for OnCloseContextMenu. If the provider
                    // yields nothing, Tag and the separator are left untouched.
                    contextMenu.Tag = menuItems;
                }
            }
        }

        private void OnCloseContextMenu(object sender, RoutedEventArgs e)
        {
            var contextMenu = (ContextMenu)sender;

            // The separator is collapsed on every close, whether or not items were added.
            GetSeparator(contextMenu).Visibility = Visibility.Collapsed;

            var menuItems = contextMenu.Tag as IEnumerable<MenuItem>;

            if (menuItems != null)
            {
                foreach (var menuItem in menuItems)
                {
                    contextMenu.Items.Remove(menuItem);
                }

                // Clearing Tag prevents a later close from trying to remove the same items again.
                contextMenu.Tag = null;
            }
        }

        private static Separator GetSeparator(ContextMenu contextMenu)
        {
            return contextMenu.Items.OfType<Separator>().First(s => (s.Tag == SeparatorTag));
        }
        #endregion Context menu

        public class ClipEventArgs : EventArgs
        {
            private readonly evveTix.CharacterAnimation.TimelineClip _clip;

            public ClipEventArgs(evveTix.CharacterAnimation.TimelineClip clip)
            {
                if (clip == null)
                {
                    // A null clip is rejected, so GetClip never returns null.
                    throw new ArgumentNullException("clip");
                }

                _clip = clip;
            }

            public evveTix.CharacterAnimation.TimelineClip GetClip()
            {
                return _clip;
            }
        }

        public sealed class NamedClipEventArgs : ClipEventArgs
        {
            private readonly string _name;

            public NamedClipEventArgs(evveTix.CharacterAnimation.TimelineClip clip, string name)
                : base(clip)
            {
                if (string.IsNullOrEmpty(name))
                {
                    // An empty name is also rejected here, with the same ArgumentNullException as
                    // a null one.
                    throw new ArgumentNullException("name");
                }

                _name = name;
            }

            public string GetCodecName()
            {
                return _name;
            }
        }
    }
}
