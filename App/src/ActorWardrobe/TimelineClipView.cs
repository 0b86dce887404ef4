namespace ActorWardrobe
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using cytaRia;
    using evveTix.CharacterAnimation;

    public sealed class TimelineClipView : UserControl, IComponentConnector, IStyleConnector
    {
        private MenuProvider menuSource;
        private EventHandler<ClipEventArgs> clipSelected;
        private EventHandler<ClipLabelEventArgs> clipLabelSelected;
        private bool contentLoaded;
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(StringLookup.cpr(-2113567803), typeof(string), typeof(TimelineClipView));
        public static readonly object SeparatorTag = new object();

        public TimelineClipView()
        {
            this.InitializeComponent();
        }

        public string Title
        {
            get { return (string)this.GetValue(TimelineClipView.TitleProperty); }
            set { this.SetValue(TimelineClipView.TitleProperty, value); }
        }

        public event EventHandler<ClipEventArgs> ClipSelected
        {
            add
            {
                EventHandler<ClipEventArgs> snapshot;
                EventHandler<ClipEventArgs> current = this.clipSelected;
                do
                {
                    snapshot = current;
                    EventHandler<ClipEventArgs> updated = (EventHandler<ClipEventArgs>)Delegate.Combine(snapshot, value);
                    current = Interlocked.CompareExchange<EventHandler<ClipEventArgs>>(ref this.clipSelected, updated, snapshot);
                }
                while (current != snapshot);
            }
            remove
            {
                EventHandler<ClipEventArgs> snapshot;
                EventHandler<ClipEventArgs> current = this.clipSelected;
                do
                {
                    snapshot = current;
                    EventHandler<ClipEventArgs> updated = (EventHandler<ClipEventArgs>)Delegate.Remove(snapshot, value);
                    current = Interlocked.CompareExchange<EventHandler<ClipEventArgs>>(ref this.clipSelected, updated, snapshot);
                }
                while (current != snapshot);
            }
        }

        public event EventHandler<ClipLabelEventArgs> ClipLabelSelected
        {
            add
            {
                EventHandler<ClipLabelEventArgs> snapshot;
                EventHandler<ClipLabelEventArgs> current = this.clipLabelSelected;
                do
                {
                    snapshot = current;
                    EventHandler<ClipLabelEventArgs> updated = (EventHandler<ClipLabelEventArgs>)Delegate.Combine(snapshot, value);
                    current = Interlocked.CompareExchange<EventHandler<ClipLabelEventArgs>>(ref this.clipLabelSelected, updated, snapshot);
                }
                while (current != snapshot);
            }
            remove
            {
                EventHandler<ClipLabelEventArgs> snapshot;
                EventHandler<ClipLabelEventArgs> current = this.clipLabelSelected;
                do
                {
                    snapshot = current;
                    EventHandler<ClipLabelEventArgs> updated = (EventHandler<ClipLabelEventArgs>)Delegate.Remove(snapshot, value);
                    current = Interlocked.CompareExchange<EventHandler<ClipLabelEventArgs>>(ref this.clipLabelSelected, updated, snapshot);
                }
                while (current != snapshot);
            }
        }

        private void OnSelectMenuItemClick(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            TimelineClip dataContext = (TimelineClip)item.DataContext;
            DelegateHelper.RaiseEvent<ClipEventArgs>(this, this.clipSelected, new ClipEventArgs(dataContext));
        }

        private void OnRemoveMenuItemClick(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            TimelineClip dataContext = (TimelineClip)item.DataContext;
            dataContext.Parent.Remove(dataContext);
        }

        private void OnClipMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            TimelineClip dataContext = (TimelineClip)((ClipMenuItem)sender).DataContext;
            DelegateHelper.RaiseEvent<ClipEventArgs>(this, this.clipSelected, new ClipEventArgs(dataContext));
            e.Handled = true;
        }

        private void OnLabelMenuItemClick(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            TimelineClip dataContext = (TimelineClip)item.DataContext;
            string tag = (string)item.Tag;
            DelegateHelper.RaiseEvent<ClipLabelEventArgs>(this, this.clipLabelSelected, new ClipLabelEventArgs(dataContext, tag));
        }

        private void OnContextMenuOpened(object sender, RoutedEventArgs e)
        {
            MenuItem[] menuItems;
            MenuProvider provider = this.GetMenuSource();
            if (provider != null)
            {
                IEnumerable<MenuItem> enumerable = provider.__nfbf9f18713f1b16166a70f23();
                if (enumerable != null)
                {
                    menuItems = enumerable.ToArray<MenuItem>();
                    if (menuItems.Length != 0)
                    {
                        ContextMenu menu = (ContextMenu)sender;
                        Separator separator = FindTaggedSeparator(menu);
                        separator.Visibility = Visibility.Visible;
                        int count = menu.Items.IndexOf(separator) + 1;
                        foreach (MenuItem item in menuItems)
                        {
                            menu.Items.Insert(count++, item);
                        }
                        menu.Tag = menuItems;
                    }
                }
            }
        }

        public MenuProvider GetMenuSource()
        {
            return this.menuSource;
        }

        public void SetMenuSource(MenuProvider source)
        {
            this.menuSource = source;
        }

        private void OnContextMenuClosed(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = (ContextMenu)sender;
            FindTaggedSeparator(menu).Visibility = Visibility.Collapsed;
            if (menu.Tag is IEnumerable<MenuItem> tag)
            {
                foreach (MenuItem item in tag)
                {
                    menu.Items.Remove(item);
                }
                menu.Tag = null;
            }
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            this.contentLoaded = true;
        }

        [DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IStyleConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                {
                    ContextMenu menu = (ContextMenu)target;
                    menu.Opened += new RoutedEventHandler(this.OnContextMenuOpened);
                    ((ContextMenu)target).Closed += new RoutedEventHandler(this.OnContextMenuClosed);
                    break;
                }
                case 2:
                    ((MenuItem)target).Click += new RoutedEventHandler(this.OnSelectMenuItemClick);
                    break;

                case 3:
                    ((MenuItem)target).Click += new RoutedEventHandler(this.OnLabelMenuItemClick);
                    break;

                case 4:
                    ((MenuItem)target).Click += new RoutedEventHandler(this.OnLabelMenuItemClick);
                    break;

                case 5:
                    ((MenuItem)target).Click += new RoutedEventHandler(this.OnLabelMenuItemClick);
                    break;

                case 6:
                    ((MenuItem)target).Click += new RoutedEventHandler(this.OnRemoveMenuItemClick);
                    break;

                default:
                    break;
            }
        }

        private static Separator FindTaggedSeparator(ContextMenu menu)
        {
            return Enumerable.First<Separator>(menu.Items.OfType<Separator>(), item => item.Tag == TimelineClipView.SeparatorTag);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this.contentLoaded)
            {
                this.contentLoaded = true;
                Uri resourceLocator = new Uri(StringLookup.cpr(-2113568180), UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
        }

        public class ClipEventArgs : EventArgs
        {
            private readonly TimelineClip clip;

            public ClipEventArgs(TimelineClip clip)
            {
                if (clip == null)
                {
                    throw new ArgumentNullException(StringLookup.cpr(-2113568138));
                }
                this.clip = clip;
            }

            public TimelineClip Clip() => 
                this.clip;
        }

        public sealed class ClipLabelEventArgs : TimelineClipView.ClipEventArgs
        {
            private readonly string label;

            public ClipLabelEventArgs(TimelineClip clip, string label) : base(clip)
            {
                if (string.IsNullOrEmpty(label))
                {
                    throw new ArgumentNullException(StringLookup.cpr(-2113568189));
                }
                this.label = label;
            }

            public string Label() => 
                this.label;
        }
    }
}
