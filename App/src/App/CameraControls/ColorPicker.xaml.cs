/*
 * Provides a WPF color-editing control that keeps a SharpDX color in a two-way dependency property
 * and mirrors it on a button's background and text color. The user picks a new color either
 * through a modal color dialog or through an eye dropper that samples a rendered scene. For the
 * eye dropper, the control raises a request event whose handlers fill in a render panel and a
 * scene. A nested capture object then holds the mouse and translates panel coordinates into
 * viewport pixels until one click picks a color and ends the capture.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using cytaRia;
using SharpDX;
using Color = SharpDX.Color;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace App.CameraControls
{
    /// <summary>
    /// A control for editing colors.
    /// </summary>
    public sealed partial class ColorPicker
    {
        /// <summary>
        /// Two-way binding by default lets a bound view-model receive colors picked here; every
        /// change, including ones set from a binding, runs SelectedColorChangedHandler.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor",
                                                                           typeof(Color),
                                                                           typeof(ColorPicker),
                                                                           new FrameworkPropertyMetadata(Color.Gray,
                                                                           FrameworkPropertyMetadataOptions.AffectsRender |
                                                                           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                           SelectedColorChangedHandler));

        /// <summary>
        /// The property is registered under the name "Title", and the Title wrapper below reads and
        /// writes it; the default header content is the string "Color".
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Title",
                                                                    typeof(object),
                                                                    typeof(ColorPicker),
                                                                    new FrameworkPropertyMetadata("Color",
                                                                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                    FrameworkPropertyMetadataOptions.AffectsParentMeasure 
                                                                    |FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Registered without metadata, so the value defaults to false.
        /// </summary>
        public static readonly DependencyProperty ShowEyeDropperProperty = DependencyProperty.Register("ShowEyeDropper",typeof(bool), typeof(ColorPicker));
        /// <summary>
        /// Listeners are added and removed only through AddColorChanged and RemoveColorChanged, and
        /// the list is raised from SelectedColorChangedHandler.
        /// </summary>
        private EventHandler SelectedColorChanged;
        /// <summary>
        /// Handlers are expected to fill in the render panel and scene on the event arguments that
        /// DisplayColorPicker passes them.
        /// </summary>
        private EventHandler<SceneRequestedEventArgs> RequestEyeDropper;

        /// <summary>
        /// The selected color.
        /// </summary>
        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public void AddColorChanged(EventHandler handler)
        {
            // Lock-free update: the combined delegate is stored only if the field still holds the
            // snapshot it was built from; otherwise the loop retries with the newer value, so a
            // concurrent add or remove is not lost.
            EventHandler selectedColorChanged = SelectedColorChanged;
            EventHandler eventHandler;
            do
            {
                eventHandler = selectedColorChanged;
                EventHandler eventHandler2 = (EventHandler)Delegate.Combine(eventHandler, handler);
                selectedColorChanged = System.Threading.Interlocked.CompareExchange(ref SelectedColorChanged, eventHandler2, eventHandler);
            }
            while (selectedColorChanged != eventHandler);
        }

        public void RemoveColorChanged(EventHandler handler)
        {
            EventHandler selectedColorChanged = SelectedColorChanged;
            EventHandler eventHandler;
            do
            {
                eventHandler = selectedColorChanged;
                // Delegate.Remove returns the list unchanged when the handler is not present, so
                // removing an unknown handler is harmless.
                EventHandler eventHandler2 = (EventHandler)Delegate.Remove(eventHandler, handler);
                selectedColorChanged = System.Threading.Interlocked.CompareExchange(ref SelectedColorChanged, eventHandler2, eventHandler);
            }
            while (selectedColorChanged != eventHandler);
        }

        private static void SelectedColorChangedHandler(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var newColor = (Color)e.NewValue;

            // The alpha channel is dropped, so the button always shows the color fully opaque.
            var winformsColor = System.Windows.Media.Color.FromRgb(newColor.R, newColor.G, newColor.B);

            var colorpicker = (ColorPicker)target;
            colorpicker.BtnColorPicker.Background = new SolidColorBrush(winformsColor);

            var colorVector = newColor.ToVector3();

            // The comparison uses the RGB vector length against Gray's. Black (0,0,0) has length
            // 0, which is below Gray's length of about 0.87, so the text turns white. White
            // (1,1,1) has length about 1.73, so the text stays black.
            var light = colorVector.Length() < Color.Gray.ToVector3().Length();
            colorpicker.BtnColorPicker.Foreground = light ? Brushes.White : Brushes.Black;

            // The event is raised after the button is repainted, so listeners see the updated
            // visuals.
            DelegateHelper.RaiseEvent(colorpicker, colorpicker.SelectedColorChanged);
        }

        /// <summary>
        /// The title of the control.
        /// </summary>
        public object Title
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public bool ShowEyeDropper
        {
            get { return (bool)GetValue(ShowEyeDropperProperty); }
            set { SetValue(ShowEyeDropperProperty, value); }
        }

        public ColorPicker()
        {
            InitializeComponent();
        }

        private void ShowColorDialog(object sender, RoutedEventArgs e)
        {
            using (var dialog = new ColorDialog())
            {
                dialog.SetColor(SelectedColor);
                // The dialog is owned by the window that contains this control, so it stays modal
                // to that window.
                bool? result = dialog.ShowDialog(Window.GetWindow(this));
                // A false or null result, such as a cancelled dialog, leaves the selection
                // unchanged.
                if (result == true)
                {
                    SelectedColor = dialog.GetColor();
                }
            }
        }

        private void DisplayColorPicker(object sender, RoutedEventArgs e)
        {
            var eventArgs = new SceneRequestedEventArgs();
            // The event arguments start empty, and a handler must supply both the render panel and
            // the scene. If either is missing, the eye dropper is not started.
            DelegateHelper.RaiseEvent(this, RequestEyeDropper, eventArgs);

            if (eventArgs.GetSourceElement() == null)
            {
                return;
            }

            if (eventArgs.Scene != null)
            {
                EyeDropperCapture.Begin(this, eventArgs.GetSourceElement(), eventArgs.Scene);
            }
        }

        public void AddSceneRequested(EventHandler<SceneRequestedEventArgs> handler)
        {
            EventHandler<SceneRequestedEventArgs> requestEyeDropper = RequestEyeDropper;
            EventHandler<SceneRequestedEventArgs> eventHandler;
            do
            {
                eventHandler = requestEyeDropper;
                EventHandler<SceneRequestedEventArgs> eventHandler2 = (EventHandler<SceneRequestedEventArgs>)Delegate.Combine(eventHandler, handler);
                requestEyeDropper = System.Threading.Interlocked.CompareExchange(ref RequestEyeDropper, eventHandler2, eventHandler);
            }
            while (requestEyeDropper != eventHandler);
        }

        public void RemoveSceneRequested(EventHandler<SceneRequestedEventArgs> handler)
        {
            EventHandler<SceneRequestedEventArgs> requestEyeDropper = RequestEyeDropper;
            EventHandler<SceneRequestedEventArgs> eventHandler;
            do
            {
                eventHandler = requestEyeDropper;
                EventHandler<SceneRequestedEventArgs> eventHandler2 = (EventHandler<SceneRequestedEventArgs>)Delegate.Remove(eventHandler, handler);
                requestEyeDropper = System.Threading.Interlocked.CompareExchange(ref RequestEyeDropper, eventHandler2, eventHandler);
            }
            while (requestEyeDropper != eventHandler);
        }
        
        #region color picker

        /// <summary>
        /// No reference to the instance is kept; it stays reachable through the mouse handlers it
        /// subscribes on the color picker, and it becomes unreachable once OnMouseButtonDown
        /// detaches them.
        /// </summary>
        private sealed class EyeDropperCapture
        {
            /// <summary>
            /// Shared by all captures and loaded lazily on the first Begin.
            /// </summary>
            private static System.Windows.Input.Cursor pipetteCursor;

            private readonly ColorPicker colorPicker;
            private readonly FrameworkElement renderPanel;
            private readonly CharacterEditor scene;

            private EyeDropperCapture(ColorPicker colorPicker, FrameworkElement renderPanel, CharacterEditor scene)
            {
                this.colorPicker = colorPicker;
                this.renderPanel = renderPanel;
                this.scene = scene;

                AttachEvents();
            
                // Mouse capture makes moves and the next click outside the control's bounds still
                // arrive here, which lets the user point at the render panel.
                colorPicker.CaptureMouse();
            
                // Sets the correct cursor immediately, before any mouse move. With null arguments,
                // the position is read from Mouse.GetPosition.
                OnMouseMove(null, null);
            }

            public static void Begin(ColorPicker colorPicker, FrameworkElement renderPanel, CharacterEditor scene)
            {
                if (colorPicker == null)
                {
                    throw new ArgumentNullException("colorPicker");
                }
                if (renderPanel == null)
                {
                    throw new ArgumentNullException("renderPanel");
                }
                if (scene == null)
                {
                    throw new ArgumentNullException("scene");
                }

                LoadPipetteCursor();
            
                new EyeDropperCapture(colorPicker, renderPanel, scene);
            }

            #region static methods

            /// <summary>
            /// The cursor is loaded only while the cache is empty, so the resource is read once per
            /// process.
            /// </summary>
            private static void LoadPipetteCursor()
            {
                if (pipetteCursor == null)
                {
                    using (var stream = ResourceLoader.OpenFile("Cursors/pipette.cur"))
                    {
                        pipetteCursor = new System.Windows.Input.Cursor(stream);
                        stream.Close();
                    }
                }
            }

            #endregion

            #region colorpicker logic

            private void AttachEvents()
            {
                colorPicker.MouseMove += OnMouseMove;
                colorPicker.MouseLeftButtonDown += OnMouseButtonDown;
            }

            private void DetachEvents()
            {
                colorPicker.MouseMove -= OnMouseMove;
                colorPicker.MouseLeftButtonDown -= OnMouseButtonDown;
            }

            private void OnMouseButtonDown(object sender, MouseButtonEventArgs e)
            {
                // A click outside the panel yields null; the capture still ends, but the current
                // selection is kept.
                Color? color = GetColorAtCurrentMousePosition(e);
                if (color != null)
                {
                    colorPicker.SelectedColor = color.Value;
                }

                DetachEvents();
                colorPicker.ReleaseMouseCapture();
                // Clearing the local cursor restores the inherited cursor instead of the pipette
                // or No cursor.
                colorPicker.Cursor = null;
            
                // Unchecks the eye-dropper toggle so its state matches the ended capture.
                colorPicker.BtnEyeDropper.IsChecked = false;
            }
            private void OnMouseMove(object sender, MouseEventArgs e)
            {
                UpdateCursor(e);
            }

            private void UpdateCursor(MouseEventArgs e)
            {
                Color? color = GetColorAtCurrentMousePosition(e);
                // The No cursor shows when the pointer is outside the panel, where a click would
                // not pick a color.
                colorPicker.Cursor = color == null ? System.Windows.Input.Cursors.No : pipetteCursor;
            }

            private Color? GetColorAtCurrentMousePosition(MouseEventArgs e)
            {
                System.Windows.Point pos = e != null ? e.GetPosition(renderPanel) : Mouse.GetPosition(renderPanel);

                // The size is floored so the hit area covers only whole device-independent pixels
                // of the panel.
                System.Windows.Rect canvas = new System.Windows.Rect(0, 0, Math.Floor(renderPanel.ActualWidth), Math.Floor(renderPanel.ActualHeight));
                if (canvas.Contains(pos))
                {
                    // Panel coordinates are scaled to the scene's viewport resolution. For
                    // example, with a 400-wide panel and an 800-wide viewport, pos.X 100.5 gives
                    // floor(201.0) = 201.
                    var x = Math.Floor(pos.X * scene.DefaultViewport.Width / renderPanel.ActualWidth);
                    var y = Math.Floor(pos.Y * scene.DefaultViewport.Height / renderPanel.ActualHeight);

                    var point = new Vector2((float)x, (float)y);

                    return scene.GetColorAtPoint(point);
                }

                return null;
            }

            #endregion
        }

        /// <summary>
        /// A mutable carrier that request handlers fill in. Both members start null, and
        /// DisplayColorPicker reads them back after the event is raised.
        /// </summary>
        public sealed class SceneRequestedEventArgs : EventArgs
        {
            private FrameworkElement sourceElement;
            private CharacterEditor scene;

            public FrameworkElement GetSourceElement()
            {
                return sourceElement;
            }

            public void SetSourceElement(FrameworkElement value)
            {
                sourceElement = value;
            }
            
            public CharacterEditor Scene
            {
                get { return scene; }
                set { scene = value; }
            }
        }
        
        #endregion
    }
}
