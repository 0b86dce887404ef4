/*
 * A WPF control for a timeline clip's context menu. It raises the AddTake and SetAsROI routed
 * events for its owner, and it deletes a clip or edits its description by itself, using the
 * clicked menu item's DataContext. Controls that callers add to the GetExtraItems collection are
 * put into the menu after a tagged separator each time the menu opens. They are removed again when
 * it closes, and a shared static tag marks which items are extras.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using evveTix.CharacterAnimation;
using System.Linq;
using System.Collections.ObjectModel;

namespace App.Timeline
{
    /// <summary>
    /// Interaction logic for TimelineControl.xaml
    /// </summary>
    public sealed partial class TimelineClipMenu : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the TimelineClipMenu class.
        /// </summary>
        public TimelineClipMenu()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Direct routing means only handlers attached to this control itself receive the event; it
        /// does not bubble to ancestors.
        /// </summary>
        public static readonly RoutedEvent SetAsRoiEvent = EventManager.RegisterRoutedEvent("SetAsROI", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(TimelineClipMenu));
        public event RoutedEventHandler SetAsROI
        {
            add { AddHandler(SetAsRoiEvent, value); }
            remove { RemoveHandler(SetAsRoiEvent, value); }
        }

        public static readonly RoutedEvent AddTakeEvent = EventManager.RegisterRoutedEvent("AddTake", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(TimelineClipMenu));
        public event RoutedEventHandler AddTake
        {
            add { AddHandler(AddTakeEvent, value); }
            remove { RemoveHandler(AddTakeEvent, value); }
        }

        private void AddTakeClick(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(AddTakeEvent, this);
            RaiseEvent(args);
        }

        private void DeleteTakeClick(object sender, RoutedEventArgs e)
        {
            // The menu item's DataContext must be a TimelineClip; any other context makes the cast
            // fail, and a null context makes the Parent access throw.
            TimelineClip clip = (TimelineClip)((MenuItem)sender).DataContext;
            clip.Parent.Remove(clip);
        }

        private void EditDescriptionClick(object sender, RoutedEventArgs e)
        {
            TimelineClip clip = (TimelineClip)((MenuItem)sender).DataContext;
            clip.Description = DescriptionEditor.Edit(clip.Description);
        }

        public Collection<Control> GetExtraItems() { return contextMenuElements; }
        /// <summary>
        /// The same control instances are reused every time the menu opens, so callers fill this
        /// collection once rather than per opening.
        /// </summary>
        private readonly Collection<Control> contextMenuElements = new Collection<Control>();
        /// <summary>
        /// Extras are recognised by reference identity with this object, so the menu's own items
        /// are never removed; any Tag a caller set on an extra item is overwritten.
        /// </summary>
        private static readonly object ContextMenuElementTag = new object();

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Remove context menu items we added during the last contextmenu close
            ContextMenu menu = (ContextMenu)sender;
            // Clears extras left from an earlier opening so they are not inserted twice.
            RemoveContextMenuElementsFrom(menu);

            // Bind items with the Command CommandParameter
            if (GetExtraItems().Any())
            {
                foreach (MenuItem item in GetExtraItems().OfType<MenuItem>().Where(m => m.Command != null))
                {
                    // Each extra item's command receives the menu's DataContext, the clip, as its
                    // parameter.
                    item.CommandParameter = menu.DataContext;
                }

                // Insert context menu items
                Separator separator = FindContextMenuSeparatorFor(menu);
                int index = menu.Items.IndexOf(separator);
                foreach (Control newItem in GetExtraItems())
                {
                    newItem.Tag = ContextMenuElementTag;

                    // An element can have only one logical parent, so an extra still held by
                    // another context menu must be detached first or the insert fails.
                    if (newItem.Parent is ContextMenu)
                        ((ContextMenu)newItem.Parent).Items.Remove(newItem);

                    // Incrementing first puts the extras right after the separator in their
                    // collection order; with the separator at index 3, they land at 4, 5, 6.
                    index++;
                    menu.Items.Insert(index, newItem);
                }
            }
        }

        private void RemoveContextMenuElementsFrom(ContextMenu menu)
        {
            // ToArray takes a snapshot so items can be removed without changing the collection
            // being enumerated.
            Control[] controlsToRemove = menu.Items.Cast<Control>().Where(m => m.Tag == ContextMenuElementTag).ToArray();
            foreach (Control item in controlsToRemove)
            {
                menu.Items.Remove(item);
            }
        }

        private Separator FindContextMenuSeparatorFor(ContextMenu menu)
        {
            // Single throws unless exactly one separator carries this tag.
            return menu.Items.OfType<Separator>().Where(s => Equals(s.Tag, "TimelineContextMenuSeparator")).Single();
        }

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            RemoveContextMenuElementsFrom((ContextMenu)sender);
        }

        private void SetAsROI_Click(object sender, RoutedEventArgs e)
        {
            // When the click did not come from a MenuItem, the sender becomes the event source.
            Object context = sender;

            // See http://stackoverflow.com/questions/9118380/bubbling-up-the-command-from-the-context-menu-item-in-a-wpf-listview-control
            if (e.OriginalSource is MenuItem)
            {
                ContextMenu contextMenu = (ContextMenu)ItemsControl.ItemsControlFromItemContainer(((MenuItem)e.OriginalSource));
                // Walks two logical parents up from the element the menu was opened on, and that
                // ancestor becomes the source of the raised event.
                context = ((FrameworkElement)((FrameworkElement)contextMenu.PlacementTarget).Parent).Parent;
            }

            RoutedEventArgs args = new RoutedEventArgs(SetAsRoiEvent, context);
            RaiseEvent(args);
        }
    }
}
