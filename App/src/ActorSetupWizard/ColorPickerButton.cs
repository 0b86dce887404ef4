/*
 * Shows a color as a button and lets the user change it either through a dialog or by sampling a
 * pixel from a rendered scene. SelectedColor is a two-way dependency property, and its change
 * callback recolors the button, picks a contrasting text brush and raises the color-changed event.
 * Checking the eyedropper toggle raises the picked event so that subscribers can supply a source
 * element and a scene. When both are supplied, a helper captures the mouse, shows a cursor that
 * tells whether the pointer is over the source, and on the next left click stores the sampled
 * color and unchecks the toggle.
 */
namespace ActorSetupWizard
{
    using cytaRia;
    using System;
    using System.CodeDom.Compiler;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;

    public sealed class ColorPickerButton : UserControl, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Defaults to Gray and binds two-way by default, so colors chosen here flow back to a
        /// bound source without an explicit Mode.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(ResourceStrings4.GetString(-1721252450), typeof(SharpDX.Color), typeof(ColorPickerButton), new FrameworkPropertyMetadata(SharpDX.Color.Gray, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnSelectedColorChanged)));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(ResourceStrings4.GetString(-1721252438), typeof(object), typeof(ColorPickerButton), new FrameworkPropertyMetadata(ResourceStrings4.GetString(-1721297787), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Registered without metadata, so its default is false and no callback runs when it
        /// changes.
        /// </summary>
        public static readonly DependencyProperty ShowEyeDropperProperty = DependencyProperty.Register(ResourceStrings4.GetString(-1721252418), typeof(bool), typeof(ColorPickerButton));

        /// <summary>
        /// Backing delegate for the subscriptions managed by AddColorChanged and
        /// RemoveColorChanged.
        /// </summary>
        private EventHandler colorChanged;
        private EventHandler<ColorPickedEventArgs> colorPicked;
        private Button colorButton;
        private ToggleButton eyeDropperButton;
        /// <summary>
        /// Guards InitializeComponent so the markup is loaded only once.
        /// </summary>
        private bool _contentLoaded;

        public ColorPickerButton()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Lock-free subscription: it combines the handler with the list it read, and
        /// CompareExchange stores the result only if the field still holds that list. Otherwise it
        /// retries with the list that was stored meanwhile. Adding the same handler twice makes it
        /// run twice.
        /// </summary>
        public void AddColorChanged(EventHandler value)
        {
            EventHandler handler = this.colorChanged;
            while (true)
            {
                EventHandler comparand = handler;
                EventHandler a = (EventHandler)Delegate.Combine(comparand, value);
                handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.colorChanged, a, comparand);
                if (handler == comparand)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Same compare-and-swap loop as AddColorChanged, applied to the picked-event list.
        /// </summary>
        public void AddColorPicked(EventHandler<ColorPickedEventArgs> value)
        {
            EventHandler<ColorPickedEventArgs> handler = this.colorPicked;
            while (true)
            {
                EventHandler<ColorPickedEventArgs> comparand = handler;
                EventHandler<ColorPickedEventArgs> a = (EventHandler<ColorPickedEventArgs>)Delegate.Combine(comparand, value);
                handler = System.Threading.Interlocked.CompareExchange<EventHandler<ColorPickedEventArgs>>(ref this.colorPicked, a, comparand);
                if (handler == comparand)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Runs only when the effective value actually changes, and it relies on Connect having
        /// already assigned colorButton. Alpha is dropped by FromRgb.
        /// </summary>
        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SharpDX.Color color = (SharpDX.Color)e.NewValue;
            System.Windows.Media.Color mediaColor = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
            ColorPickerButton control = (ColorPickerButton)d;
            control.colorButton.Background = new SolidColorBrush(mediaColor);
            // Brightness is the length of the RGB vector with components in 0..1. Gray
            // (128,128,128) measures about 0.87, so pure red (1.0) gets black text and navy (about
            // 0.50) gets white text.
            float brightness = color.ToVector3().Length();
            bool isDark = brightness < SharpDX.Color.Gray.ToVector3().Length();
            control.colorButton.Foreground = isDark ? Brushes.White : Brushes.Black;
            // Raised after the button is repainted, so handlers see the updated visuals.
            DelegateHelper.RaiseEvent(control, control.colorChanged);
        }

        /// <summary>
        /// Only an explicit true result changes the color. Cancel or a null result leaves
        /// SelectedColor untouched, and assigning SelectedColor runs the change callback.
        /// </summary>
        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            using (ColorPickerDialog dialog = new ColorPickerDialog())
            {
                dialog.SetColor(this.SelectedColor);
                bool? result = dialog.ShowDialog(Window.GetWindow(this));
                if (result == true)
                {
                    this.SelectedColor = dialog.GetColor();
                }
            }
        }

        private void EyeDropperButton_Checked(object sender, RoutedEventArgs e)
        {
            // The args start with no source or scene. Subscribers must fill in both, or the
            // eyedropper session does not start.
            ColorPickedEventArgs args = new ColorPickedEventArgs();
            DelegateHelper.RaiseEvent<ColorPickedEventArgs>(this, this.colorPicked, args);
            if (args.GetSource() != null && args.Scene != null)
            {
                EyeDropperCapture.Attach(this, args.GetSource(), args.Scene);
            }
        }

        /// <summary>
        /// Loading the markup calls Connect for each named element, which wires the two buttons.
        /// </summary>
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Uri resourceLocator = new Uri(ResourceStrings4.GetString(-1721252533), UriKind.Relative);
                System.Windows.Application.LoadComponent(this, resourceLocator);
            }
        }

        /// <summary>
        /// Id 1 is the color button and id 2 is the eyedropper toggle. Any other id only marks the
        /// content as loaded.
        /// </summary>
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.colorButton = (Button)target;
                    this.colorButton.Click += new RoutedEventHandler(this.ColorButton_Click);
                    return;

                case 2:
                    this.eyeDropperButton = (ToggleButton)target;
                    this.eyeDropperButton.Checked += new RoutedEventHandler(this.EyeDropperButton_Checked);
                    return;
            }
            this._contentLoaded = true;
        }

        /// <summary>
        /// Compare-and-swap counterpart of AddColorChanged. Delegate.Remove drops the last matching
        /// entry, and removing a handler that was never added leaves the list unchanged.
        /// </summary>
        public void RemoveColorChanged(EventHandler value)
        {
            EventHandler handler = this.colorChanged;
            while (true)
            {
                EventHandler comparand = handler;
                EventHandler a = (EventHandler)Delegate.Remove(comparand, value);
                handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.colorChanged, a, comparand);
                if (handler == comparand)
                {
                    return;
                }
            }
        }

        public void RemoveColorPicked(EventHandler<ColorPickedEventArgs> value)
        {
            EventHandler<ColorPickedEventArgs> handler = this.colorPicked;
            while (true)
            {
                EventHandler<ColorPickedEventArgs> comparand = handler;
                EventHandler<ColorPickedEventArgs> a = (EventHandler<ColorPickedEventArgs>)Delegate.Remove(comparand, value);
                handler = System.Threading.Interlocked.CompareExchange<EventHandler<ColorPickedEventArgs>>(ref this.colorPicked, a, comparand);
                if (handler == comparand)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Assigning a value equal to the current one does not run OnSelectedColorChanged.
        /// </summary>
        public SharpDX.Color SelectedColor
        {
            set
            {
                this.SetValue(SelectedColorProperty, value);
            }
            get
            {
                return (SharpDX.Color)this.GetValue(SelectedColorProperty);
            }
        }

        public bool ShowEyeDropper
        {
            set
            {
                this.SetValue(ShowEyeDropperProperty, value);
            }
            get
            {
                return (bool)this.GetValue(ShowEyeDropperProperty);
            }
        }

        public object Title
        {
            set
            {
                this.SetValue(TitleProperty, value);
            }
            get
            {
                return this.GetValue(TitleProperty);
            }
        }

        /// <summary>
        /// One instance per eyedropper activation. It is not stored in any field; the handlers it
        /// subscribes on the owner keep it alive until Unsubscribe runs.
        /// </summary>
        private sealed class EyeDropperCapture
        {
            /// <summary>
            /// Shared by all sessions and loaded on first use by LoadCursor.
            /// </summary>
            private static Cursor eyeDropperCursor;
            private readonly ColorPickerButton owner;
            private readonly FrameworkElement source;
            private readonly SceneViewport viewport;

            private EyeDropperCapture(ColorPickerButton owner, FrameworkElement source, SceneViewport viewport)
            {
                this.owner = owner;
                this.source = source;
                this.viewport = viewport;
                this.Subscribe();
                // Capturing on the owner routes moves and clicks anywhere on screen to its
                // handlers, while PickColor maps positions relative to the source element.
                owner.CaptureMouse();
                // Passing null makes PickColor read the current pointer position, so the cursor is
                // correct before the first move.
                this.UpdateCursor(null);
            }

            /// <summary>
            /// Validates all three arguments before anything is loaded or subscribed.
            /// </summary>
            public static void Attach(ColorPickerButton owner, FrameworkElement source, SceneViewport viewport)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(ResourceStrings4.GetString(-1721252384));
                }
                if (source == null)
                {
                    throw new ArgumentNullException(ResourceStrings4.GetString(-1721252373));
                }
                if (viewport == null)
                {
                    throw new ArgumentNullException(ResourceStrings4.GetString(-1721252354));
                }
                LoadCursor();
                new EyeDropperCapture(owner, source, viewport);
            }

            /// <summary>
            /// Reads the cursor resource only when no cursor has been cached yet.
            /// </summary>
            private static void LoadCursor()
            {
                if (eyeDropperCursor == null)
                {
                    using (Stream stream = ResourceLoader2.OpenStream(ResourceStrings4.GetString(-1721252479)))
                    {
                        eyeDropperCursor = new Cursor(stream);
                        stream.Close();
                    }
                }
            }

            private void Subscribe()
            {
                this.owner.MouseMove += new MouseEventHandler(this.OnMouseMove);
                this.owner.MouseLeftButtonDown += new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
            }

            private void Unsubscribe()
            {
                this.owner.MouseMove -= new MouseEventHandler(this.OnMouseMove);
                this.owner.MouseLeftButtonDown -= new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
            }

            /// <summary>
            /// Any left click ends the session. The color changes only when the click lands inside
            /// the source, but the subscriptions, capture, cursor and toggle state are reset in
            /// every case.
            /// </summary>
            private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                SharpDX.Color? color = this.PickColor(e);
                if (color.HasValue)
                {
                    this.owner.SelectedColor = color.Value;
                }
                this.Unsubscribe();
                this.owner.ReleaseMouseCapture();
                // Null clears the local cursor so the control falls back to its inherited one.
                this.owner.Cursor = null;
                this.owner.eyeDropperButton.IsChecked = false;
            }

            private void OnMouseMove(object sender, MouseEventArgs e)
            {
                this.UpdateCursor(e);
            }

            private void UpdateCursor(MouseEventArgs e)
            {
                SharpDX.Color? color = this.PickColor(e);
                // Shows the "No" cursor while the pointer is outside the source.
                this.owner.Cursor = color.HasValue ? eyeDropperCursor : Cursors.No;
            }

            /// <summary>
            /// Scales the pointer position from the element's size in device-independent units to
            /// the viewport's pixel size. For a 400×300 element over an 800×600 viewport, the point
            /// (100.4, 50.7) maps to pixel (200, 101). Returns null when the point falls outside
            /// the floored bounds.
            /// </summary>
            private SharpDX.Color? PickColor(MouseEventArgs e)
            {
                Point point = e != null ? e.GetPosition(this.source) : Mouse.GetPosition(this.source);
                Rect bounds = new Rect(0d, 0d, Math.Floor(this.source.ActualWidth), Math.Floor(this.source.ActualHeight));
                if (bounds.Contains(point))
                {
                    double x = Math.Floor(point.X * this.viewport.DefaultViewport.Width / this.source.ActualWidth);
                    double y = Math.Floor(point.Y * this.viewport.DefaultViewport.Height / this.source.ActualHeight);
                    SharpDX.Vector2 pixel = new SharpDX.Vector2((float)x, (float)y);
                    return this.viewport.GetPixelColor(pixel);
                }
                return null;
            }
        }

        /// <summary>
        /// Filled in by ColorPicked subscribers. The source is exposed through methods and the
        /// scene through a property.
        /// </summary>
        public sealed class ColorPickedEventArgs : EventArgs
        {
            private FrameworkElement source;
            private SceneViewport scene;

            public FrameworkElement GetSource()
            {
                return this.source;
            }

            public void SetSource(FrameworkElement value)
            {
                this.source = value;
            }

            public SceneViewport Scene
            {
                get
                {
                    return this.scene;
                }
                set
                {
                    this.scene = value;
                }
            }
        }
    }
}
