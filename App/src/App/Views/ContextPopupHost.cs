/*
 * WPF view helpers: a converter that ANDs bound values, a clip control with a brush property, and
 * a content host that ties a template border's background to its enclosing button. Also two labels
 * that pan and orbit a CharacterViewport camera, and a help panel that answers IItemSource with
 * fixed values. On left press both camera labels snapshot the mouse and camera and capture the
 * mouse. On each move they rebuild the camera from the total drag offset, notify the viewport,
 * copy its camera view and redraw.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using SharpDX;

namespace App.Views
{
    public sealed class AllTrueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null array yields null rather than false; an empty array yields true because All
            // holds vacuously.
            if (values == null) return null;

            // Equals compares boxed values, so only a bool true counts; a string "True" or the
            // integer 1 fails.
            return values.All(a => Equals(a, true));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion is one-way, so a binding that writes back through this converter
            // throws.
            throw new NotSupportedException();
        }
    }

    public sealed partial class TimelineClip2 : UserControl
    {
        public TimelineClip2()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty TimelineClipBrushProperty =
             DependencyProperty.Register("TimelineClipBrush", typeof(Brush), typeof(TimelineClip2),
                new PropertyMetadata(Brushes.Silver));

        /// <summary>
        /// Gets or sets the timeline clip brush.
        /// </summary>
        /// <value>The timeline clip brush.</value>
        public Brush TimelineClipBrush
        {
            get { return (Brush)GetValue(TimelineClipBrushProperty); }
            set { SetValue(TimelineClipBrushProperty, value); }
        }
    }

    public sealed class ContextPopupHost : ContentControl
    {
        public ContextPopupHost()
        {
            // Binding setup waits for Loaded, when the template's named parts can be looked up.
            this.Loaded += new RoutedEventHandler(CustomContentControl_Loaded);
        }

        public static readonly DependencyProperty MenuProperty =
            DependencyProperty.Register("Menu", typeof(ContextMenu), typeof(ContextPopupHost));

        public static readonly DependencyProperty PopupProperty =
            DependencyProperty.Register("Popup", typeof(Popup), typeof(ContextPopupHost));

        public ContextMenu Menu
        {
            get { return (ContextMenu)GetValue(MenuProperty); }
            set { SetValue(MenuProperty, value); }
        }

        public Popup Popup
        {
            get { return (Popup)GetValue(PopupProperty); }
            set { SetValue(PopupProperty, value); }
        }

        void CustomContentControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a template or an element named HeaderBorder nothing is bound, and the border
            // keeps its own background.
            if (this.Template != null)
            {
                Border border = this.Template.FindName("HeaderBorder", this) as Border;
                if (border != null)
                {
                    Binding bind = new Binding()
                    {
                        Path = new PropertyPath("(Background)")
                    };
                    // Under a Button parent the nearest Border ancestor supplies the background.
                    // FindAncestor starts above the binding target, so HeaderBorder never binds to
                    // itself.
                    if (this.Parent is Button)
                    {
                        bind.RelativeSource = new RelativeSource()
                        {
                            Mode = RelativeSourceMode.FindAncestor,
                            AncestorType = typeof(Border)
                        };
                    }
                    else
                    {
                        // Otherwise the nearest ButtonBase ancestor in the visual tree supplies
                        // it; if there is none the binding does not resolve.
                        bind.RelativeSource = new RelativeSource()
                        {
                            Mode = RelativeSourceMode.FindAncestor,
                            AncestorType = typeof(ButtonBase)
                        };
                    }
                    // Loaded can fire again when the control is reloaded; SetBinding then replaces
                    // the earlier binding rather than adding a second.
                    border.SetBinding(Border.BackgroundProperty, bind);
                }
            }
        }
    }

    public sealed class CameraFreeViewButton : Label
    {
        /// <summary>
        /// Must be assigned before the first left press, since the press and move handlers
        /// dereference it without a check.
        /// </summary>
        public CharacterViewport Viewport;
        /// <summary>
        /// Background before the drag, restored on release.
        /// </summary>
        private Brush background;
        private System.Windows.Point prevPosition;
        /// <summary>
        /// Camera state and mouse position at press. Each move offsets from these rather than from
        /// the previous move, so drag error does not accumulate.
        /// </summary>
        private Vector3 prevTarget, prevCameraPos;
        public CameraFreeViewButton()
        {
            MouseLeftButtonDown += new MouseButtonEventHandler(CameraOrbitViewButton_MouseLeftButtonDown);
            MouseMove += new MouseEventHandler(CameraViewButton_MouseMove);
            MouseLeftButtonUp += new MouseButtonEventHandler(CameraOrbitViewButton_MouseLeftButtonUp);
            Cursor = Cursors.SizeAll;
        }
        void CameraOrbitViewButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            prevPosition = Mouse.GetPosition(this);
            prevTarget = Viewport.DefaultCamera.Target;
            prevCameraPos = Viewport.DefaultCamera.Position;
            CaptureMouse();
            background = Background;
            Background = Brushes.LightGray;
        }

        void CameraOrbitViewButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Background = background;
            ReleaseMouseCapture();
        }

        void CameraViewButton_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                // Axis perpendicular to both the view direction and world up, so a horizontal drag
                // pans sideways.
                Vector3 side = Vector3.Cross(prevTarget - prevCameraPos, Vector3.Up);
                side.Normalize();
                var difference = e.GetPosition(this) - prevPosition;
                // 0.01 units per pixel, with Y negated because screen Y grows downward. Example:
                // 100 px right and 50 px down give horDelta 1.0 and verDelta -0.5, moving the
                // camera 1 unit along side and 0.5 units down.
                var horDelta = 0.01f * (float)difference.X;
                var verDelta = -0.01f * (float)difference.Y;
                Vector3 movementVector = new Vector3(0.0f, verDelta, 0.0f) + horDelta * side;
                // Position and target shift by the same vector, so the view direction is kept and
                // the camera only translates.
                Viewport.DefaultCamera.Position = prevCameraPos + movementVector;
                Viewport.DefaultCamera.Target = prevTarget + movementVector;

                // The View is copied from the camera before DrawAndPresent, so the frame is drawn
                // with the new pose.
                Viewport.NotifyStateChanged();

                Viewport.View = Viewport.DefaultCamera.View;
                Viewport.DrawAndPresent();
            }
        }
    }

    public sealed class CameraRotateLabel : Label
    {
        public CharacterViewport Viewport;
        private Brush background;
        private System.Windows.Point prevPosition;
        private Vector3 prevTarget, prevCameraPos;
        public CameraRotateLabel()
        {
            MouseLeftButtonDown += new MouseButtonEventHandler(CameraOrbitViewButton_MouseLeftButtonDown);
            MouseMove += new MouseEventHandler(CameraViewButton_MouseMove);
            MouseLeftButtonUp += new MouseButtonEventHandler(CameraOrbitViewButton_MouseLeftButtonUp);
            Cursor = Cursors.SizeAll;
        }
        void CameraOrbitViewButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            prevPosition = Mouse.GetPosition(this);
            prevTarget = Viewport.DefaultCamera.Target;
            prevCameraPos = Viewport.DefaultCamera.Position;
            CaptureMouse();
            background = Background;
            Background = Brushes.LightGray;
        }

        void CameraOrbitViewButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Background = background;
            ReleaseMouseCapture();
        }

        void CameraViewButton_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                // Offset from the camera to the target at press time; this is the vector that gets
                // rotated.
                Vector3 relative = prevTarget - prevCameraPos;
                // Horizontal drag turns at 0.1 degrees per pixel, while vertical drag changes
                // height at 0.01 units per pixel, not an angle. Example: 90 px right turns the
                // offset 9 degrees about world Y. 100 px down adds 1 to newPosition.Y, and since
                // position is target minus offset, the camera ends 1 unit lower.
                float delta_x = 0.1f*(float)(e.GetPosition(this).X - prevPosition.X);
                float delta_y = 0.01f*(float)(e.GetPosition(this).Y - prevPosition.Y);
                Quaternion quatY = Quaternion.RotationAxis(Vector3.UnitY, MathUtil.DegreesToRadians(delta_x)); //Rotate around global Y axis                
                quatY.Normalize();
                Vector3 newPosition = Vector3.Transform(relative, quatY);
                newPosition.Y += delta_y;
                // The target stays at its press value, so the camera orbits around it.
                Viewport.DefaultCamera.Position = prevTarget - newPosition;
                Viewport.DefaultCamera.Target = prevTarget;

                Viewport.NotifyStateChanged();

                Viewport.View = Viewport.DefaultCamera.View;
                Viewport.DrawAndPresent();
            }
        }
    }

    internal sealed partial class AboutView : HelpPanel, IItemSource
    {
        public AboutView()
        {
            InitializeComponent();
        }

        IRootContent IItemSource.GetItemInfo()
        {
            return IRootContent.About;
        }
        string IItemSource.GetItemName()
        {
            return "Loading...";
        }
        void IItemSource.Start() { }
        IItemSource IItemSource.Duplicate()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Reports running every time and discards each Finished subscriber, so no listener is ever
        /// told this source finished.
        /// </summary>
        bool IItemSource.IsRunning()
        {
            return true;
        }
        void IItemSource.AddFinished(EventHandler value) { }
        void IItemSource.RemoveFinished(EventHandler value) { }
    }
}
