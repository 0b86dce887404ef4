/*
 * A WPF control that shows a timeline clip panel whose context menu can be extended with controls
 * supplied by the caller. Each time the menu opens, earlier inserted entries are removed. Menu
 * items that have a command get the menu's data context as their parameter, and every inserted
 * control is placed right after the tagged separator. Closing the menu removes them again. A
 * private tag object marks the inserted entries so they can be found later. Other menu handlers
 * duplicate a clip's description, remove a clip from its parent, or raise SetAsROI with the
 * clicked element's data context.
 */
using System.Linq;
using System.Windows.Controls;
using evveTix.CharacterAnimation;

namespace Editor.Shortcuts
{
	public sealed partial class TimelineClipPanel : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The menu's XAML must hold exactly one Separator with this tag, because FindSeparator
        /// uses Single and throws on zero or several matches.
        /// </summary>
        public const string SEPARATOR_TAG = "CustomItemsSeparator";

        public static readonly System.Windows.RoutedEvent SetAsRoiEvent = System.Windows.EventManager.RegisterRoutedEvent("SetAsROI", System.Windows.RoutingStrategy.Direct, typeof(System.Windows.RoutedEventHandler), typeof(TimelineClipPanel));

        /// <summary>
        /// Compared by reference, so only controls inserted by this panel match it when they are
        /// removed.
        /// </summary>
        static readonly object DispatchSetAsROIEvent_Tag = new object();

        public TimelineClipPanel()
        {
            InitializeComponent();
        }

        private void DispatchSetAsROIEvent(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.FrameworkElement element = (System.Windows.FrameworkElement)sender;
            // The clicked element's DataContext becomes the event's Source, and the direct
            // strategy means that only handlers attached to this control receive it.
            System.Windows.RoutedEventArgs eventArgs = new System.Windows.RoutedEventArgs(SetAsRoiEvent, element.DataContext);
            RaiseEvent(eventArgs);
        }

        public event System.Windows.RoutedEventHandler SetAsROI
        {
            add
            {
                AddHandler(SetAsRoiEvent, value);
            }
            remove
            {
                RemoveHandler(SetAsRoiEvent, value);
            }
        }

        /// <summary>
        /// GetInsertedItems returns this live instance, so items that callers add to it appear the
        /// next time the menu opens.
        /// </summary>
        readonly System.Collections.ObjectModel.Collection<System.Windows.Controls.Control> _CustomMenuItems =
            new System.Collections.ObjectModel.Collection<System.Windows.Controls.Control>();

        public System.Collections.ObjectModel.Collection<System.Windows.Controls.Control> GetInsertedItems()
        {
            return _CustomMenuItems;
        }

        private void HandleContextMenuOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            var menu = (System.Windows.Controls.ContextMenu)sender;
            // Clearing first means a menu that still holds tagged items from an earlier opening
            // doesn't get them twice.
            RestoreCustomMenuItems(menu);

            if (GetInsertedItems().Any())
            {
                PopulateCustomMenuItems(menu);
            }
        }

        private void PopulateCustomMenuItems(System.Windows.Controls.ContextMenu menu)
        {
            foreach (var commandItem in GetInsertedItems().OfType<MenuItem>().Where((mi) => mi.Command != null))
            {
                commandItem.CommandParameter = menu.DataContext;
            }

            var separator = FindSeparator(menu);
            int i = menu.Items.IndexOf(separator);
            foreach (var item in GetInsertedItems())
            {
                // A WPF element can have only one logical parent, so an item still held by another
                // ContextMenu is detached before it is inserted.
                item.Tag = DispatchSetAsROIEvent_Tag;
                if (item.Parent is ContextMenu)
                {
                    ((ContextMenu)item.Parent).Items.Remove(item);
                }
                // Incrementing before the insert keeps the items in order after the separator:
                // with the separator at index 3, three items land at 4, 5 and 6.
                ++i;
                menu.Items.Insert(i, item);
            }
        }

        private void HandleContextMenuClosed(object sender, System.Windows.RoutedEventArgs e)
        {
            RestoreCustomMenuItems((System.Windows.Controls.ContextMenu)sender);
        }

        private void RestoreCustomMenuItems(System.Windows.Controls.ContextMenu menu)
        {
            // ToArray takes a snapshot, so removing items doesn't change the collection while it
            // is being enumerated.
            var custom = menu.Items.Cast<Control>().Where((c) => c.Tag == DispatchSetAsROIEvent_Tag).ToArray();
            foreach (var item in custom)
            {
                menu.Items.Remove(item);
            }
        }

        private Separator FindSeparator(ContextMenu menu)
        {
            var separator = (menu.Items.OfType<Separator>().Single((s) => object.Equals(s.Tag, SEPARATOR_TAG)));
            return separator;
        }

        private void HandleDuplicateClick(object sender, System.Windows.RoutedEventArgs evt)
        {
            // The sender must be a MenuItem whose DataContext is a TimelineClip, otherwise the
            // casts throw.
            var clip = (TimelineClip)((MenuItem)sender).DataContext;
            clip.Description = ClipDescriptionUtils.Duplicate(clip.Description);
        }

        private void HandleRemoveClick(object sender, System.Windows.RoutedEventArgs evt)
        {
            var clip = 
                (TimelineClip)
                ((MenuItem)sender).DataContext;
            clip.Parent.Remove(clip);
        }

        public System.Windows.Media.Brush TimelineClipBrush
        {
            get
            {
                return (System.Windows.Media.Brush)GetValue(TimelineClipBrushProperty);
            }
            set
            {
                SetValue(TimelineClipBrushProperty, value);
            }
        }
        
        /// <summary>
        /// If nothing sets the brush, it defaults to Silver.
        /// </summary>
        public static readonly System.Windows.DependencyProperty TimelineClipBrushProperty =
            System.Windows.DependencyProperty.Register("TimelineClipBrush", typeof(System.Windows.Media.Brush), typeof(TimelineClipPanel), new System.Windows.PropertyMetadata(System.Windows.Media.Brushes.Silver));
    }
}
