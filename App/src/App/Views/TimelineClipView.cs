using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using evveTix.CharacterAnimation;
using cytaRia;

namespace App.Views {
    /// <summary>
    /// Shows timeline clips, each with a context menu
    /// </summary>
    public sealed partial class TimelineClipView : UserControl {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimelineClipView"/> class.
        /// </summary>
        public TimelineClipView() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Title
        /// </summary>
        public static readonly DependencyProperty TitleProperty = 
            DependencyProperty.Register(StringTable.pxg(1111069563), typeof(string), typeof(TimelineClipView));

        /// <summary>
        /// Separator tag for helper entries
        /// </summary>
        public static readonly object SeparatorTag = new object();

        /// <summary>
        /// Gets/sets the title DP
        /// </summary>
        public string Title {
            get { return (string)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// This may be null, in which case the menu shows only its fixed entries.
        /// </summary>
        private IMenuItemSource menuSource;

        /// <summary>
        /// Returns timeline clip context menu helper
        /// </summary>
        /// <returns>The context menu helper</returns>
        public IMenuItemSource GetMenuSource() {
            return this.menuSource;
        }

        /// <summary>
        /// Sets timeline clip context menu helper
        /// </summary>
        /// <param name="source">The helper to set</param>
        public void SetMenuSource(IMenuItemSource source) {
            this.menuSource = source;
        }

        #region Events

        public event EventHandler<ClipEventArgs> ClipActivated;

        public event EventHandler<ClipTagEventArgs> ClipTagActivated;
        #endregion

        private void OnRemoveClick(object sender, RoutedEventArgs e) {
            // Each context menu sits inside an item template, so a menu item's DataContext is the
            // clip that the menu belongs to.
            TimelineClip clip = (TimelineClip)((MenuItem)sender).DataContext;
            clip.Parent.Remove(clip);
        }

        private void OnClipMouseDown(object sender, MouseButtonEventArgs e) {
            TimelineClip clip = (TimelineClip)((dje_qKTKXCMWCA8BGRYX8SW7RKSUA24HAX3XZN7JB7CUGMKXNLX9GM5SHV3JD9NB9U2KE2L9A7F3MA4EMA_ejd)sender).DataContext;
            DelegateHelper.RaiseEvent<ClipEventArgs>(this, this.ClipActivated, new ClipEventArgs(clip));
            // The mouse-down is marked handled so it does not travel on to parent elements once
            // the clip has been activated.
            e.Handled = true;
        }

        private void OnActivateClick(object sender, RoutedEventArgs e) {
            TimelineClip clip = (TimelineClip)((MenuItem)sender).DataContext;
            DelegateHelper.RaiseEvent<ClipEventArgs>(this, this.ClipActivated, new ClipEventArgs(clip));
        }

        private void OnTagMenuItemClick(object sender, RoutedEventArgs e) {
            MenuItem item = (MenuItem)sender;
            TimelineClip clip = (TimelineClip)item.DataContext;
            // The tag comes from the XAML Tag attribute. ClipTagEventArgs throws if it is null or
            // empty, so every item that uses this handler needs a non-empty string Tag.
            string tag = (string)item.Tag;
            DelegateHelper.RaiseEvent<ClipTagEventArgs>(this, this.ClipTagActivated, new ClipTagEventArgs(clip, tag));
        }

        /// <summary>
        /// Helper items are inserted fresh each time the menu opens and taken out again on close,
        /// so the same MenuItem instances from the source are never left in two menus at once. If
        /// the source returns null or an empty sequence, the separator stays collapsed and menu.Tag
        /// is left untouched.
        /// </summary>
        private void OnContextMenuOpened(object sender, RoutedEventArgs e) {
            IMenuItemSource source = this.GetMenuSource();
            if(source != null) {
                IEnumerable<MenuItem> items = source.GetMenuItems();
                if(items != null) {
                    // The sequence is copied into an array once, so the items inserted now are
                    // exactly the items removed on close, even if enumerating the source again
                    // would yield different ones.
                    MenuItem[] helperItems = items.ToArray();
                    if(helperItems.Length > 0) {
                        ContextMenu menu = (ContextMenu)sender;
                        Separator separator = FindHelperSeparator(menu);
                        separator.Visibility = Visibility.Visible;
                        // Helper items go directly after the tagged separator, in source order.
                        // For example, with the separator at index 5 and two helper items, they
                        // land at 6 and 7.
                        int index = menu.Items.IndexOf(separator) + 1;
                        foreach(MenuItem item in helperItems) {
                            menu.Items.Insert(index++, item);
                        }
                        // The menu's Tag records which items were added, so the Closed handler can
                        // remove only those and leave the fixed entries in place.
                        menu.Tag = helperItems;
                    }
                }
            }
        }

        /// <summary>
        /// This undoes OnContextMenuOpened. It hides the separator and removes the recorded helper
        /// items. When nothing was added, Tag is null, so only the separator is hidden.
        /// </summary>
        private void OnContextMenuClosed(object sender, RoutedEventArgs e) {
            ContextMenu menu = (ContextMenu)sender;
            Separator separator = FindHelperSeparator(menu);
            separator.Visibility = Visibility.Collapsed;
            IEnumerable<MenuItem> helperItems = menu.Tag as IEnumerable<MenuItem>;
            if(helperItems != null) {
                foreach(MenuItem item in helperItems) {
                    menu.Items.Remove(item);
                }
                // Clearing the Tag keeps a later close from trying to remove items that were
                // already taken out.
                menu.Tag = null;
            }
        }

        /// <summary>
        /// The separator is found by reference to SeparatorTag rather than by position, so the
        /// fixed entries can be reordered in XAML. First throws if no separator carries that tag,
        /// so the menu template must always include one.
        /// </summary>
        static Separator FindHelperSeparator(ContextMenu menu) {
            return menu.Items
                .OfType<Separator>()
                .First(separator => separator.Tag == TimelineClipView.SeparatorTag);
        }

        #region Event Arg Classes

        /// <summary>
        /// Represents tagged menu item event args
        /// </summary>
        public sealed class ClipTagEventArgs: ClipEventArgs {
            private readonly string tag;

            /// <summary>
            /// Initializes a new instance of <see cref="TimelineClipView.ClipTagEventArgs"/> class.
            /// </summary>
            /// <param name="clip">The timeline clip which is the DataContext of the clicked item</param>
            /// <param name="tag">The tag of the clicked item</param>
            public ClipTagEventArgs(TimelineClip clip, string tag) : base(clip) {
                // An empty tag is rejected in the same way as a null tag.
                if(string.IsNullOrEmpty(tag)) {
                    throw new ArgumentNullException(StringTable.pxg(1111070201));
                }
                this.tag = tag;
            }

            /// <summary>
            /// Gets the tag of the clicked item
            /// </summary>
            /// <returns>The tag</returns>
            public string GetTag() {
                return this.tag;
            }
        }

        /// <summary>
        /// Represents an event concerning a timeline clip
        /// </summary>
        public class ClipEventArgs: EventArgs {
            private readonly TimelineClip clip;

            /// <summary>
            /// Initializes a new instance of <see cref="TimelineClipView.ClipEventArgs"/> class.
            /// </summary>
            /// <param name="clip">The timeline clip</param>
            public ClipEventArgs(TimelineClip clip) {
                // Handlers can therefore rely on GetClip never returning null.
                if(clip == null) {
                    throw new ArgumentNullException(StringTable.pxg(1111070190));
                }
                this.clip = clip;
            }
            /// <summary>
            /// Gets the timeline clip
            /// </summary>
            /// <returns>Value</returns>
            public TimelineClip GetClip() {
                return this.clip;
            }
        }
        #endregion
    }
}
