/*
 * A color-picker control that shows SelectedColor on a button and lets the user change it either
 * through a color dialog or by sampling a pixel from a scene with an eyedropper. Every change,
 * whether from the dialog, the eyedropper or a binding, goes through the dependency property
 * callback, which repaints the button and raises SelectedColorChanged. The eyedropper first raises
 * StartedChoosing so a listener can supply the element and scene to sample. It then runs an
 * EyedropperSession that captures the mouse, shows a cursor that depends on whether the pointer is
 * over the element, and ends on the first left click.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using cytaRia;

namespace App.Views {
    public sealed partial class ChangeNotifyingControl : UserControl, IComponentConnector {
        public event EventHandler SelectedColorChanged;
        public event EventHandler<SceneEventArgs> StartedChoosing;

        public ChangeNotifyingControl() {
            InitializeComponent();
        }

        /// <summary>
        /// WPF runs the change callback only when the value really changes, so setting the same
        /// color again raises no SelectedColorChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor",
            typeof(SharpDX.Color),
            typeof(ChangeNotifyingControl),
            new FrameworkPropertyMetadata(
                SharpDX.Color.Gray,
                FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (dependencyObject, e) => {
                    var self = (ChangeNotifyingControl)dependencyObject;

                    var selectedColor = (SharpDX.Color)e.NewValue;
                    // Alpha is dropped: FromRgb builds an opaque color from the three channels.
                    var newColor = System.Windows.Media.Color.FromRgb(selectedColor.R, selectedColor.G, selectedColor.B);

                    self.btnColorViewer.Background = new System.Windows.Media.SolidColorBrush(newColor);

                    // Picks readable text by comparing the RGB vector length (channels scaled to
                    // 0..1) with gray's, which is about sqrt(3)/2 ≈ 0.87 with every channel near
                    // half. Pure red has length 1, which is above that, so its text is black; dark
                    // navy falls below it and gets white text.
                    var selectedColorFloat = selectedColor.ToVector3().Length();
                    var thredshold = SharpDX.Color.Gray.ToVector3().Length();
                    self.btnColorViewer.Foreground = selectedColorFloat < thredshold ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Black;

                    DelegateHelper.RaiseEvent(self, self.SelectedColorChanged);
                }
            )
        );

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title",
            typeof(object),
            typeof(ChangeNotifyingControl),
            new FrameworkPropertyMetadata(
                "...",
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender
            )
        );

        public static readonly DependencyProperty ShowEyeDropperProperty = DependencyProperty.Register(
            "ShowEyeDropper",
            typeof(bool),
            typeof(ChangeNotifyingControl)
        );

        public SharpDX.Color SelectedColor {
            get { return (SharpDX.Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public object Title {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool ShowEyeDropper {
            get { return (bool)GetValue(ShowEyeDropperProperty); }
            set { SetValue(ShowEyeDropperProperty, value); }
        }

        /// <summary>
        /// The dialog starts at the current color and is owned by this control's window. Only an
        /// explicit true result is applied; false or null leaves SelectedColor unchanged.
        /// </summary>
        private void OnColorViewerClick(object sender, RoutedEventArgs e) {
            using (var dialog = new ColorDialog()) {
                dialog.xmd(SelectedColor);
                bool? result = dialog.xme(Window.GetWindow(this));
                if (result == true) {
                    SelectedColor = dialog.xmc();
                }
            }
        }

        /// <summary>
        /// Handlers are expected to fill the args with an element and a scene. If either is still
        /// null after the event, no session starts.
        /// </summary>
        private void OnEyedropperChecked(object sender, RoutedEventArgs e) {
            var args = new SceneEventArgs();
            DelegateHelper.RaiseEvent(this, StartedChoosing, args);
            if (args.GetElement() != null) {
                if (args.Scene != null) {
                    EyedropperSession.Start(this, args.GetElement(), args.Scene);
                }
            }
        }

        /// <summary>
        /// Nothing keeps a reference to a session except the owner's event subscriptions. Those
        /// delegates keep it alive until Unsubscribe removes them.
        /// </summary>
        private sealed class EyedropperSession {
            /// <summary>
            /// Static, so the cursor is loaded once and shared by all later sessions.
            /// </summary>
            private static Cursor eyedropperCursor;
            private readonly ChangeNotifyingControl owner;
            private readonly FrameworkElement element;
            private readonly SceneModel scene;

            private EyedropperSession(ChangeNotifyingControl owner, FrameworkElement element, SceneModel scene) {
                this.owner = owner;
                this.element = element;
                this.scene = scene;
                Subscribe();
                // Capturing the mouse routes moves and clicks to the owner even when the pointer
                // is outside it, which is how a click on the scene element reaches this session.
                owner.CaptureMouse();
                // Passing null makes PickColor read the current mouse position, so the cursor is
                // correct before the first move.
                UpdateCursor(null);
            }

            public static void Start(ChangeNotifyingControl owner, FrameworkElement element, SceneModel scene) {
                if (owner == null) {
                    throw new ArgumentNullException(StringTable.pxg(1111069617));
                }
                if (element == null) {
                    throw new ArgumentNullException(StringTable.pxg(1111069628));
                }
                if (scene == null) {
                    throw new ArgumentNullException(StringTable.pxg(1111069575));
                }
                LoadCursor();
                new EyedropperSession(owner, element, scene);
            }

            private static void LoadCursor() {
                if (eyedropperCursor == null) {
                    using (Stream stream = ResourceLoader2.ffq(StringTable.pxg(1111069586))) {
                        eyedropperCursor = new Cursor(stream);
                        stream.Close();
                    }
                }
            }

            private void Subscribe() {
                owner.MouseMove += OnMouseMove;
                owner.MouseLeftButtonDown += OnMouseLeftButtonDown;
            }

            private void Unsubscribe() {
                owner.MouseMove -= OnMouseMove;
                owner.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            }

            /// <summary>
            /// The session ends on any left click. A click outside the element leaves the color
            /// unchanged, and it still releases capture, restores the inherited cursor and unchecks
            /// the toggle.
            /// </summary>
            private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
                SharpDX.Color? color = PickColor(e);
                if (color.HasValue) {
                    owner.SelectedColor = color.Value;
                }
                Unsubscribe();
                owner.ReleaseMouseCapture();
                owner.Cursor = null;
                owner.btnEyedropper.IsChecked = false;
            }

            private void OnMouseMove(object sender, MouseEventArgs e) {
                UpdateCursor(e);
            }

            private void UpdateCursor(MouseEventArgs e) {
                SharpDX.Color? color = PickColor(e);
                owner.Cursor = color.HasValue ? eyedropperCursor : Cursors.No;
            }

            /// <summary>
            /// Maps the element-local point to a viewport pixel by scaling. For example, with an
            /// element 400 wide, a viewport 800 wide and X = 150.6, x = floor(150.6 * 800 / 400) =
            /// 301. Points outside the floored element size give null.
            /// </summary>
            private SharpDX.Color? PickColor(MouseEventArgs e) {
                Point position = e != null ? e.GetPosition(element) : Mouse.GetPosition(element);
                var bounds = new Rect(0d, 0d, Math.Floor(element.ActualWidth), Math.Floor(element.ActualHeight));
                if (bounds.Contains(position)) {
                    double x = Math.Floor(position.X * scene.DefaultViewport.Width / element.ActualWidth);
                    double y = Math.Floor(position.Y * scene.DefaultViewport.Height / element.ActualHeight);
                    var pixel = new SharpDX.Vector2((float)x, (float)y);
                    return scene.fmf(pixel);
                }
                return null;
            }
        }

        /// <summary>
        /// A mutable carrier that StartedChoosing handlers fill in and the control then reads.
        /// </summary>
        public sealed class SceneEventArgs : EventArgs {
            private FrameworkElement element;
            private SceneModel scene;

            public FrameworkElement GetElement() {
                return element;
            }

            public void SetElement(FrameworkElement value) {
                element = value;
            }

            public SceneModel Scene {
                get { return scene; }
                set { scene = value; }
            }
        }
    }
}
