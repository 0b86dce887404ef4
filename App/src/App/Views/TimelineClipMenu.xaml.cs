/*
 * Code-behind for a clip's context menu. It deletes a clip, edits its description through a text
 * dialog, and raises the SetAsROI routed event with the item's DataContext as source. Owners can
 * add controls to a collection, and these are spliced into the menu each time it opens. They go
 * right after the Separator tagged "Tag" and are marked with a private tag object. The marked
 * items are removed again on open, before reinsertion, and on close.
 */
using evveTix.CharacterAnimation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for TimelineClipMenu.xaml
    /// </summary>
    public sealed partial class TimelineClipMenu : UserControl
    {
        public TimelineClipMenu()
        {
            InitializeComponent();
        }

        private void Del_Click(object sender, RoutedEventArgs routedEventArgs)
        {
            TimelineClip timelineClip = (TimelineClip)((MenuItem)sender).DataContext;
            // The clip removes itself through its Parent.
            timelineClip.Parent.Remove(timelineClip);
        }

        /// <summary>
        /// Direct routing means only handlers attached to this control receive the event.
        /// </summary>
        public static readonly RoutedEvent SetAsRoiRoutedEvent = EventManager.RegisterRoutedEvent("SetAsROI", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(TimelineClipMenu));

        public event RoutedEventHandler SetAsROI
        {
            add { AddHandler(SetAsRoiRoutedEvent, value); }
            remove { RemoveHandler(SetAsRoiRoutedEvent, value); }
        }

        private void CallRoutedEvent(object sender, RoutedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            // The second argument becomes the event's Source, so handlers receive the item's
            // DataContext there.
            var newEventArgs = new RoutedEventArgs(SetAsRoiRoutedEvent, element.DataContext);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Returns the live collection, which is read again on every opening.
        /// </summary>
        public Collection<Control> GetContextItems()
        {
            return _CustomItems;
        }
        private readonly Collection<Control> _CustomItems = new Collection<Control>();

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var menu = ((ContextMenu)sender);
            // Clears items left from an earlier opening so they are not inserted twice.
            RemoveCustomItems(menu);
            if(GetContextItems().Any())
            {
                InsertCustomItems(menu);
            }
        }
        private void InsertCustomItems(ContextMenu menu)
        {
            // Command items get the menu's DataContext as their parameter. Items without a command
            // are left unchanged.
            var originalMenuItems = GetContextItems().OfType<MenuItem>().Where(v=>v.Command != null);
            foreach(var menuItem in originalMenuItems)
            {
                menuItem.CommandParameter = menu.DataContext;
            }
            var separator = GetTagSeparator(menu);
            // Items are placed after the separator in collection order. With the separator at
            // index 3, items A and B go to 4 and 5.
            int index = menu.Items.IndexOf(separator);
            foreach (var i in GetContextItems())
            {
                i.Tag = CustomItemTag;
                // An element can have only one logical parent, so it is detached from another
                // ContextMenu before being inserted here.
                if (i.Parent is ContextMenu)
                    ((ContextMenu)(i.Parent)).Items.Remove(i);
                index += 1;
                menu.Items.Insert(index, i);
            }
        }
        private void RemoveCustomItems(ContextMenu menu)
        {
            // Custom items are found by reference equality with the private marker object. The
            // cast expects every menu item to be a Control.
            var removeItems = menu.Items.Cast<Control>().Where(q=>q.Tag == CustomItemTag).ToArray();
            foreach(var i in removeItems)
            {
                menu.Items.Remove(i);
            }
        }
        private Separator GetTagSeparator(ContextMenu menu)
        {
            // Single throws unless exactly one Separator has the tag "Tag".
            return menu.Items.OfType<Separator>().Where(s=> Equals(s.Tag,"Tag")).Single();
        }
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            RemoveCustomItems((ContextMenu)sender);
        }

        public Brush TimelineClipBrush
        {
            get { return (Brush)GetValue(TimelineClipBrushProperty); }
            set { SetValue(TimelineClipBrushProperty, value); }
        }

        public static readonly DependencyProperty TimelineClipBrushProperty =
            DependencyProperty.Register("TimelineClipBrush", typeof(Brush), typeof(TimelineClipMenu), new PropertyMetadata(System.Windows.Media.Brushes.Silver));

        /// <summary>
        /// A private object, so no other code can produce a matching tag.
        /// </summary>
        private static readonly object CustomItemTag = new object();

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var tcd = (TimelineClip)((MenuItem)sender).DataContext;
            // The Description is replaced by whatever EditText returns.
            tcd.Description = TextInputDialog.EditText(tcd.Description);
        }
    }
}
