/*
 * Lists timeline clips and wires the context menus built from its templates to edit a clip's
 * description, remove the clip or raise the SetAsROI routed event. Callers add their own menu
 * controls through GetAdditionalMenuItems; each time a menu opens, those controls are moved in
 * right after a tagged separator with command parameters set to the menu's data context, and they
 * are removed again on close.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using evveTix.CharacterAnimation;

namespace App.Ui
{
    public sealed class TimelineClipsControl : UserControl, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Direct routing means only handlers attached to this control receive the event; it does
        /// not bubble to parents.
        /// </summary>
        public static readonly RoutedEvent SetAsROIEvent = EventManager.RegisterRoutedEvent(ResourceStrings4.GetString(-1053661898), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(TimelineClipsControl));

        /// <summary>
        /// Identity object stored in Tag to recognise inserted items; matching is by reference, so
        /// no other Tag value collides.
        /// </summary>
        private static readonly object AddedItemMarker = new object();

        public static readonly DependencyProperty TimelineClipBrushProperty = DependencyProperty.Register(ResourceStrings4.GetString(-1053661915), typeof(Brush), typeof(TimelineClipsControl), new PropertyMetadata(Brushes.Silver));

        /// <summary>
        /// Caller-owned list; changes take effect the next time a menu opens.
        /// </summary>
        private readonly Collection<Control> additionalMenuItems = new Collection<Control>();

        internal ItemsControl clipsItemsControl;
        private bool contentLoaded;

        public TimelineClipsControl()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler SetAsROI
        {
            add { AddHandler(SetAsROIEvent, value); }
            remove { RemoveHandler(SetAsROIEvent, value); }
        }

        public Brush TimelineClipBrush
        {
            get { return (Brush)GetValue(TimelineClipBrushProperty); }
            set { SetValue(TimelineClipBrushProperty, value); }
        }

        public Collection<Control> GetAdditionalMenuItems()
        {
            return additionalMenuItems;
        }

        private void RemoveClip_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's DataContext must be a TimelineClip, or the cast throws.
            TimelineClip clip = (TimelineClip)((MenuItem)sender).DataContext;
            clip.Parent.Remove(clip);
        }

        private void EditDescription_Click(object sender, RoutedEventArgs e)
        {
            TimelineClip clip = (TimelineClip)((MenuItem)sender).DataContext;
            clip.Description = TextInputDialog.Show(clip.Description);
        }

        private void SetAsROI_Click(object sender, RoutedEventArgs e)
        {
            // For a click inside a context menu, the sender becomes the element two Parent levels
            // above the menu's placement target, so handlers receive that element as source.
            if (e.OriginalSource is MenuItem)
            {
                ContextMenu menu = (ContextMenu)ItemsControl.ItemsControlFromItemContainer((MenuItem)e.OriginalSource);
                sender = ((FrameworkElement)((FrameworkElement)menu.PlacementTarget).Parent).Parent;
            }
            RaiseEvent(new RoutedEventArgs(SetAsROIEvent, sender));
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = (ContextMenu)sender;
            // Clearing first means a reopened menu never holds the extra items twice.
            RemoveAdditionalItems(menu);
            if (GetAdditionalMenuItems().Any())
            {
                InsertAdditionalItems(menu);
            }
        }

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            RemoveAdditionalItems((ContextMenu)sender);
        }

        private void InsertAdditionalItems(ContextMenu menu)
        {
            // Commands receive the menu's data context as their parameter, so they act on the clip
            // whose menu opened.
            foreach (MenuItem item in GetAdditionalMenuItems().OfType<MenuItem>().Where(i => i.Command != null))
            {
                item.CommandParameter = menu.DataContext;
            }

            Separator separator = FindInsertionSeparator(menu);
            int index = menu.Items.IndexOf(separator);
            foreach (Control control in GetAdditionalMenuItems())
            {
                control.Tag = AddedItemMarker;
                // A WPF element can have only one logical parent, so each control is detached from
                // the menu that last held it before it is inserted.
                ContextMenu owner = control.Parent as ContextMenu;
                if (owner != null)
                {
                    owner.Items.Remove(control);
                }
                // Incrementing before inserting places items right after the separator in list
                // order; e.g. a separator at 3 puts three items at 4, 5 and 6.
                index++;
                menu.Items.Insert(index, control);
            }
        }

        private void RemoveAdditionalItems(ContextMenu menu)
        {
            // Every menu item must be a Control or Cast throws; ToArray takes a snapshot so
            // removal does not disturb the enumeration.
            Control[] added = menu.Items.Cast<Control>().Where(c => c.Tag == AddedItemMarker).ToArray();
            foreach (Control control in added)
            {
                menu.Items.Remove(control);
            }
        }

        private Separator FindInsertionSeparator(ContextMenu menu)
        {
            // Single throws InvalidOperationException unless the menu holds exactly one separator
            // with this Tag.
            return menu.Items.OfType<Separator>().Where(s => object.Equals(s.Tag, ResourceStrings4.GetString(-1053661746))).Single();
        }

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(ResourceStrings4.GetString(-1053661939), System.UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
            {
                clipsItemsControl = (ItemsControl)target;
                return;
            }
            contentLoaded = true;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        void IStyleConnector.Connect(int connectionId, object target)
        {
            // Wires handlers for menus and items created from templates; ids outside 2 to 5 are
            // ignored.
            switch (connectionId)
            {
                case 2:
                    ((ContextMenu)target).Opened += ContextMenu_Opened;
                    ((ContextMenu)target).Closed += ContextMenu_Closed;
                    break;
                case 3:
                    ((MenuItem)target).Click += SetAsROI_Click;
                    break;
                case 4:
                    ((MenuItem)target).Click += EditDescription_Click;
                    break;
                case 5:
                    ((MenuItem)target).Click += RemoveClip_Click;
                    break;
            }
        }
    }
}
