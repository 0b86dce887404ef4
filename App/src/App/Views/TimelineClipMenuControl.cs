/*
 * Runs a context menu for timeline clips. Callers add controls through GetExtraControls, and these
 * are placed after a tagged separator each time the menu opens and removed when it closes. Menu
 * items act on the clip in their data context: they remove it from its parent, edit its
 * description, or raise the direct SetAsROI event. A shared tag object marks the inserted controls
 * so they can be found again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Views
{
    public sealed partial class TimelineClipMenuControl : UserControl
    {
        readonly Collection<Control> extraControls = new Collection<Control>();
        public TimelineClipMenuControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Direct routing means only handlers attached to this control receive SetAsROI; the event
        /// does not bubble to containers.
        /// </summary>
        public static readonly RoutedEvent SetAsRoiEvent = EventManager.RegisterRoutedEvent(
            "SetAsROI", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(TimelineClipMenuControl));
        static readonly object extraControlTag = new object();
        public static readonly DependencyProperty TimelineClipBrushProperty = DependencyProperty.Register(
            "TimelineClipBrush", typeof(Brush), typeof(TimelineClipMenuControl), new PropertyMetadata(Brushes.Silver));
        public event RoutedEventHandler SetAsROI
        {
            add { AddHandler(SetAsRoiEvent, value); }
            remove { RemoveHandler(SetAsRoiEvent, value); }
        }
        public Collection<Control> GetExtraControls()
        {
            return extraControls;
        }
        void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            var clip = (evveTix.CharacterAnimation.TimelineClip)((MenuItem)sender).DataContext;
            clip.Parent.Remove(clip);
        }
        void OnDescriptionClick(object sender, RoutedEventArgs e)
        {
            var clip = (evveTix.CharacterAnimation.TimelineClip)((MenuItem)sender).DataContext;
            clip.Description = DescriptionFormatter.Edit(clip.Description);
        }

        void OnSetAsRoiClick(object sender, RoutedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            // The clip from the clicked element's data context becomes the event's Source.
            var ev = new RoutedEventArgs(SetAsRoiEvent, element.DataContext);
            RaiseEvent(ev);
        }

        void OnContextMenuClosed(object sender, RoutedEventArgs e)
        {
            RemoveExtraControls((ContextMenu)sender);
        }
        void InsertExtraControls(ContextMenu menu)
        {
            MenuItem m = null;
            // Only MenuItems that have a Command get the menu's data context as their
            // CommandParameter; other controls are inserted unchanged.
            foreach (var item in GetExtraControls().OfType<MenuItem>().Where(HasCommand))
            {
                m = item;
                m.CommandParameter = menu.DataContext;
            }
            var sep = FindExtraControlsSeparator(menu);
            // Insertion begins right after the separator, and c advances before each insert. With
            // the separator at index 3, the controls land at 4, 5 and 6 in collection order.
            var c = menu.Items.IndexOf(sep);
            foreach (var control in GetExtraControls())
            {
                control.Tag = extraControlTag;
                // A control can have only one logical parent, so it is taken out of any menu that
                // still holds it before it is inserted here.
                if (control.Parent is ContextMenu) ((ContextMenu)control.Parent).Items.Remove(control);
                c++;
                menu.Items.Insert(c, control);
            }
        }
        void RemoveExtraControls(ContextMenu menu)
        {
            // Cast<Control> expects every menu item to be a Control. ToArray copies the matches so
            // removing them does not change the collection being enumerated.
            var v = menu.Items.Cast<Control>().Where(IsExtraControl).ToArray();
            foreach (var b in v) menu.Items.Remove(b);
        }
        Separator FindExtraControlsSeparator(ContextMenu menu)
        {
            // Single throws unless exactly one separator carries the marker tag, so the menu must
            // contain that separator whenever extra controls are present.
            return menu.Items.OfType<Separator>().Where(IsExtraControlsSeparator).Single();
        }
        void OnContextMenuOpened(object sender, RoutedEventArgs e)
        { var menu = (ContextMenu)sender;
          // Clearing first means repeated opens never leave the extra controls duplicated.
          RemoveExtraControls(menu); if (GetExtraControls().Any()) InsertExtraControls(menu); }
        static bool HasCommand(MenuItem item)
        {
            return item.Command != null;
        }
        static bool IsExtraControl(Control control)
        {
            return control.Tag == extraControlTag;
        }
        static bool IsExtraControlsSeparator(Separator separator)
        {
            return Equals(separator.Tag, "ob4e0d38f235341ea95de5c16fe8190c0");
        }
        public Brush TimelineClipBrush
        {
            get
            {
                return (Brush)GetValue(TimelineClipBrushProperty);
            }
            set
            {
                SetValue(TimelineClipBrushProperty, value);
            }
        }
    }
}
