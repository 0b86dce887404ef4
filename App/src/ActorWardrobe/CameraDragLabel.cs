/*
 * Two WPF controls live here: a label that orbits the scene's default camera while the left mouse
 * button is dragged on it, and a content control that, once loaded, binds a border in its template
 * to an ancestor. On press the label stores the pointer position and both camera angles. On each
 * move it recomputes the angles from those stored values and copies the camera's view into the
 * scene. On release it restores its background and ends capture.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace ActorWardrobe
{
    public sealed class CameraDragLabel : System.Windows.Controls.Label
    {
        /// <summary>
        /// Must be assigned before the first click, because every handler dereferences it without a
        /// check.
        /// </summary>
        public SceneModel Scene;

        public CameraDragLabel()
        {
            MouseLeftButtonDown += new MouseButtonEventHandler(CustomSDL_MouseLeftButtonDown);
            MouseMove += (s, e) =>
            {
                // Capture is taken only on a left press, so hovering alone leaves the camera
                // alone. Capture also keeps moves arriving after the pointer leaves the label.
                if (IsMouseCaptured)
                {
                    // The angles come from the press-time values plus the total offset, not from
                    // the previous move, so small errors never add up. With sensitivity 0.1,
                    // dragging 50 pixels right adds 5 to Azimuth, and dragging 30 pixels down
                    // lowers Altitude by 3, since screen Y grows downward.
                    Vector v = e.GetPosition(this) - dragStart;
                    const float sensitivity = 0.1f;
                    Scene.DefaultCamera.Altitude = startAltitude - sensitivity * (float)v.Y;
                    Scene.DefaultCamera.Azimuth = startAzimuth + sensitivity * (float)v.X;
                    Scene.__ncfebd026ddfd340cdfbc5962();
                    Scene.View = Scene.DefaultCamera.View;
                    Scene.ymi();
                }
            };
            MouseLeftButtonUp += new MouseButtonEventHandler(CustomSDL_MouseLeftButtonUp);
            Cursor = Cursors.ScrollAll;
        }

        private void CustomSDL_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = Mouse.GetPosition(this);
            startAltitude = Scene.DefaultCamera.Altitude;
            startAzimuth = Scene.DefaultCamera.Azimuth;
            CaptureMouse();
            // The current brush is kept so the release handler can put it back, and light gray
            // shows that a drag is active.
            savedBackground = Background;
            Background = Brushes.LightGray;
        }

        private void CustomSDL_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Background = savedBackground;
            ReleaseMouseCapture();
        }

        private Brush savedBackground;
        private Point dragStart;
        private float startAltitude;
        private float startAzimuth;
    }

    /// <summary>
    /// Exposes a context menu and a popup as dependency properties, and on load ties a template
    /// border's background to an enclosing ancestor.
    /// </summary>
    public sealed class MenuPopupHost : System.Windows.Controls.ContentControl
    {
        public System.Windows.Controls.ContextMenu Menu { get { return (System.Windows.Controls.ContextMenu)GetValue(MenuProperty); } set { SetValue(MenuProperty, value); } }
        public System.Windows.Controls.Primitives.Popup Popup { get { return (System.Windows.Controls.Primitives.Popup)GetValue(PopupProperty); } set { SetValue(PopupProperty, value); } }

        public MenuPopupHost()
        {
            Loaded += new RoutedEventHandler(OnLoaded);
        }

        public static readonly DependencyProperty MenuProperty = DependencyProperty.Register(StringLookup.cpr(-2113620774), typeof(System.Windows.Controls.ContextMenu), typeof(MenuPopupHost));
        public static readonly DependencyProperty PopupProperty = DependencyProperty.Register(StringLookup.cpr(-2113625380), typeof(System.Windows.Controls.Primitives.Popup), typeof(MenuPopupHost));

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (Template != null)
            {
                // Nothing happens if no template is applied, or if the named part is missing or is
                // not a Border.
                Border border = Template.FindName(StringLookup.cpr(-2113610864), this) as Border;
                if (border != null)
                {
                    Binding binding = new Binding { Path = new PropertyPath(StringLookup.cpr(-2113610854)) };
                    // A host whose logical parent is a Button binds to the nearest Border
                    // ancestor, and any other host binds to the nearest ButtonBase ancestor. The
                    // property path comes from the lookup string.
                    if (Parent is Button)
                        binding.RelativeSource = new RelativeSource { Mode = RelativeSourceMode.FindAncestor, AncestorType = typeof(Border) };
                    else
                        binding.RelativeSource = new RelativeSource { Mode = RelativeSourceMode.FindAncestor, AncestorType = typeof(System.Windows.Controls.Primitives.ButtonBase) };
                    border.SetBinding(Border.BackgroundProperty, binding);
                }
            }
        }
    }
}
