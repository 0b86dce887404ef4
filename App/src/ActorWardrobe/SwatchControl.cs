namespace ActorWardrobe
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using cytaRia;

    public sealed class SwatchControl : UserControl, IComponentConnector
    {
        private EventHandler<SwatchEvents.SwatchClickedEventArgs> clicked;
        private bool contentLoaded;
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(StringLookup.cpr(-2113568215), typeof(Brush), typeof(SwatchControl), new PropertyMetadata(Brushes.Silver));

        public SwatchControl()
        {
            this.InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                base.Width = double.NaN;
                base.Height = double.NaN;
            }
        }

        public Brush Fill
        {
            get { return (Brush)base.GetValue(SwatchControl.FillProperty); }
            set { base.SetValue(SwatchControl.FillProperty, value); }
        }

        public int GetDataValue() => 
            (int)base.DataContext;

        public event EventHandler<SwatchEvents.SwatchClickedEventArgs> Clicked
        {
            add
            {
                EventHandler<SwatchEvents.SwatchClickedEventArgs> snapshot;
                EventHandler<SwatchEvents.SwatchClickedEventArgs> current = this.clicked;
                do
                {
                    snapshot = current;
                    EventHandler<SwatchEvents.SwatchClickedEventArgs> updated = (EventHandler<SwatchEvents.SwatchClickedEventArgs>)Delegate.Combine(snapshot, value);
                    current = Interlocked.CompareExchange<EventHandler<SwatchEvents.SwatchClickedEventArgs>>(ref this.clicked, updated, snapshot);
                }
                while (current != snapshot);
            }
            remove
            {
                EventHandler<SwatchEvents.SwatchClickedEventArgs> snapshot;
                EventHandler<SwatchEvents.SwatchClickedEventArgs> current = this.clicked;
                do
                {
                    snapshot = current;
                    EventHandler<SwatchEvents.SwatchClickedEventArgs> updated = (EventHandler<SwatchEvents.SwatchClickedEventArgs>)Delegate.Remove(snapshot, value);
                    current = Interlocked.CompareExchange<EventHandler<SwatchEvents.SwatchClickedEventArgs>>(ref this.clicked, updated, snapshot);
                }
                while (current != snapshot);
            }
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
            {
                ((Button)target).Click += (sender, e) => DelegateHelper.RaiseEvent<SwatchEvents.SwatchClickedEventArgs>(this, this.clicked, new SwatchEvents.SwatchClickedEventArgs(this.GetDataValue()));
            }
            else
            {
                this.contentLoaded = true;
            }
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this.contentLoaded)
            {
                this.contentLoaded = true;
                Uri resourceLocator = new Uri(StringLookup.cpr(-2113568206), UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
        }
    }
}
