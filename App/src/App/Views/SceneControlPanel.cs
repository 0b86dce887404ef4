/*
 * A calibration and scene panel whose DataContext must be a MotionCaptureSession. Connect wires
 * each named markup element to a field or a click handler, and the handlers forward to the
 * session, most of them then calling Scene.DrawAndPresent to redraw. The viewport follows the
 * session through DataContextChanged. UpdateCalibrationWarning shows or hides the warning checkbox
 * based on the session's camera count, depth flag and camera-model combination. Fields set in
 * Connect stay null until InitializeComponent has loaded the markup, so members such as
 * GetViewportElement rely on the constructor having run it.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using evveTix.SceneGraph;
using evveTix.Video;

namespace App.Views
{
    public sealed class SceneControlPanel : UserControl, IComponentConnector
    {
        internal DismissableBanner LeftCameraView;

        internal DismissableBanner RightCameraView;

        internal Expander CalibrationExpander;

        internal CheckBox CalibrationWarningCheckBox;

        internal SceneView Viewport;

        private Button markGroundButton;

        internal DockPanel ContentPanel;

        private bool contentLoaded;

        public SceneControlPanel()
        {
            this.InitializeComponent();
        }

        private MotionCaptureSession GetSession()
        {
            // Direct cast: a DataContext of another type throws InvalidCastException, and a null
            // DataContext makes every handler here fail on its first member access.
            return (MotionCaptureSession)base.DataContext;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Points the SceneView at the current session each time the DataContext is replaced.
            this.Viewport.SetSceneState(this.GetSession());
        }

        public FrameworkElement GetViewportElement()
        {
            return this.Viewport.GetContentElement();
        }

        public void SetViewportElement(FrameworkElement element)
        {
            this.Viewport.SetContentElement(element);
        }

        /// <summary>
        /// The checkbox is shown only when there are three or more cameras, no depth video, and a
        /// camera-model combination that passes the fixed-FOV test below. With fewer than three
        /// cameras or with depth video it is hidden and AutoAdjustFOV is left as it was.
        /// </summary>
        public void UpdateCalibrationWarning()
        {
            if (this.GetSession().Scene.Cameras.Count >= 3 && !this.GetSession().Scene.IsDepthVideo)
            {
                CameraModelFlags cameraModelsCombination = this.GetSession().VideoLayout.CameraModelsCombination;
                // Each test (flags & F) == F needs all bits of F set. The box is hidden when
                // FixedFovA is set without AdjustableFovA, or FixedFovB without AdjustableFovB.
                // Example: FixedFovA alone hides it and switches AutoAdjustFOV off, while
                // FixedFovA plus AdjustableFovA passes the first half, so with no FixedFovB the
                // box becomes visible.
                if ((cameraModelsCombination & CameraModelFlags.FixedFovA) == CameraModelFlags.FixedFovA && !((cameraModelsCombination & CameraModelFlags.AdjustableFovA) == CameraModelFlags.AdjustableFovA) || ((cameraModelsCombination & CameraModelFlags.FixedFovB) == CameraModelFlags.FixedFovB && !((cameraModelsCombination & CameraModelFlags.AdjustableFovB) == CameraModelFlags.AdjustableFovB)))
                {
                    this.CalibrationWarningCheckBox.Visibility = Visibility.Collapsed;
                    // Hiding the box also switches AutoAdjustFOV off; the visible branch leaves
                    // that setting unchanged.
                    this.GetSession().CalibrationSettings.AutoAdjustFOV = false;
                    return;
                }
                this.CalibrationWarningCheckBox.Visibility = Visibility.Visible;
                return;
            }
            this.CalibrationWarningCheckBox.Visibility = Visibility.Collapsed;
        }

        public static readonly RoutedCommand ResetCameraPositionsCommand = new RoutedCommand();

        /// <summary>
        /// Clicks are ignored while the session is processing. Ground planes are cleared only after
        /// InitializeDnnTracker succeeds, so a failed init leaves them intact. Only
        /// ApplicationException becomes an error dialog owned by this panel's window; other
        /// exceptions propagate. Unlike most handlers here, it does not redraw the scene.
        /// </summary>
        private void OnDnnCalibrationClick(object sender, RoutedEventArgs args)
        {
            if (this.GetSession().IsProcessing)
            {
                return;
            }
            try
            {
                if (!this.GetSession().InitializeDnnTracker())
                {
                    return;
                }
                this.GetSession().ClearGroundPlanes();
                this.GetSession().TryStartJointCalibration(true);
            }
            catch (ApplicationException ex)
            {
                Window window = Window.GetWindow(this);
                string caption = LocalizedStrings2.LocalizedText1();
                string message = ex.Message;

                global::MessageDialog.ShowError(window, caption, message);
            }
        }

        /// <summary>
        /// Toggles the mark: a ground mark on the current frame is cleared, otherwise one is placed
        /// at the current marker. The scene is redrawn either way.
        /// </summary>
        private void OnMarkGroundClick(object sender, RoutedEventArgs args)
        {
            if (this.GetSession().IsGroundMarkedInCurrentFrame)
            {
                this.GetSession().ClearGroundInCurrentFrame();
            }
            else
            {
                this.GetSession().MarkGroundAtCurrentMarker();
            }
            this.GetSession().Scene.DrawAndPresent();
        }

        private void OnClearGroundClick(object sender, RoutedEventArgs args)
        {
            this.GetSession().ClearGroundPlanes();
            this.GetSession().Scene.DrawAndPresent();
        }

        private void OnStartCalibrationClick(object sender, RoutedEventArgs args)
        {
            this.GetSession().StartCalibration();
            this.GetSession().Scene.DrawAndPresent();
        }

        private void OnClearAllCameraMarkersClick(object sender, RoutedEventArgs args)
        {
            this.GetSession().ClearCameraMarkers(true);
            this.GetSession().Scene.DrawAndPresent();
        }

        /// <summary>
        /// RepeatButton handler: each repeat adds 0.0003, so ten repeats raise the scale by 0.003.
        /// Connect case 20 subtracts the same step.
        /// </summary>
        private void OnIncreaseScaleClick(object sender, RoutedEventArgs args)
        {
            this.GetSession().CameraSystemScale += 0.0003f;
        }

        private void OnLeftBannerLinkClick(object sender, RoutedEventArgs args)
        {
            this.ContentPanel.BringIntoView();
            this.ContentPanel.Effect = GlowEffectFactory.CreateGlowEffect();
        }

        /// <summary>
        /// Expands the calibration expander before scrolling the mark-ground button into view and
        /// giving it a glow. markGroundButton is the field Connect stores for id 12.
        /// </summary>
        private void OnRightBannerLinkClick(object sender, RoutedEventArgs args)
        {
            this.CalibrationExpander.IsExpanded = true;
            this.markGroundButton.BringIntoView();
            this.markGroundButton.Effect = GlowEffectFactory.CreateGlowEffect();
        }

        private void OnPreviousGroundPlaneClick(object sender, RoutedEventArgs args)
        {
            this.GetSession().FindPreviousGroundPlane();
        }

        private void OnNextGroundPlaneClick(object sender, RoutedEventArgs args)
        {
            this.GetSession().FindNextGroundPlane();
        }

        /// <summary>
        /// Loads the markup once; the contentLoaded flag makes later calls return immediately.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-194589618), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        /// <summary>
        /// Builds a delegate of the requested type bound to the method of this instance named by
        /// handler. Delegate.CreateDelegate throws if no matching method exists.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateEventDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        /// <summary>
        /// Called during markup loading with each connection id and its element. Each id stores the
        /// element in a field, subscribes a handler, or does both (id 12). Unknown ids only set
        /// contentLoaded.
        /// </summary>
        [DebuggerNonUserCode, SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes"), GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((SceneControlPanel)target).DataContextChanged += this.OnDataContextChanged;
                    return;
                case 2:
                    ((CommandBinding)target).Executed += delegate(object sender, ExecutedRoutedEventArgs e)
                    {
                        this.GetSession().ResetCameraPositions((ResetCameraPositionsMode)e.Parameter);
                        this.GetSession().Scene.DrawAndPresent();
                    };
                    return;
                case 3:
                    this.LeftCameraView = (DismissableBanner)target;
                    return;
                case 4:
                    ((Hyperlink)target).Click += this.OnLeftBannerLinkClick;
                    return;
                case 5:
                    this.RightCameraView = (DismissableBanner)target;
                    return;
                case 6:
                    ((Hyperlink)target).Click += this.OnRightBannerLinkClick;
                    return;
                case 7:
                    ((Button)target).Click += delegate(object sender, RoutedEventArgs e)
                    {
                        if (this.GetSession().IsProcessing)
                        {
                            return;
                        }
                        try
                        {
                            this.GetSession().ClearGroundPlanes();
                            this.GetSession().TryStartCalibration(true);
                        }
                        catch (ApplicationException ex)
                        {
                            Window window = Window.GetWindow(this);
                            string caption = LocalizedStrings2.LocalizedText1();
                            string message = ex.Message;
                            global::MessageDialog.ShowError(window, caption, message);
                        }
                    };
                    return;
                case 8:
                    ((Button)target).Click += this.OnDnnCalibrationClick;
                    return;
                case 9:
                    this.CalibrationExpander = (Expander)target;
                    return;
                case 10:
                    this.CalibrationWarningCheckBox = (CheckBox)target;
                    return;
                case 11:
                    this.Viewport = (SceneView)target;
                    return;
                case 12:
                    this.markGroundButton = (Button)target;
                    this.markGroundButton.Click += this.OnMarkGroundClick;
                    return;
                case 13:
                    ((Button)target).Click += this.OnClearGroundClick;
                    return;
                case 14:
                    ((Button)target).Click += this.OnPreviousGroundPlaneClick;
                    return;
                case 15:
                    ((Button)target).Click += this.OnNextGroundPlaneClick;
                    return;
                case 16:
                    ((Button)target).Click += this.OnStartCalibrationClick;
                    return;
                // Ids 17 and 18 differ only in the flag passed to ClearCameraMarkers: true here,
                // false in the next case.
                case 17:
                    ((MenuItem)target).Click += this.OnClearAllCameraMarkersClick;
                    return;
                case 18:
                    ((MenuItem)target).Click += delegate(object sender, RoutedEventArgs e)
                    {
                        this.GetSession().ClearCameraMarkers(false);
                        this.GetSession().Scene.DrawAndPresent();
                    };
                    return;
                case 19:
                    this.ContentPanel = (DockPanel)target;
                    return;
                case 20:
                    ((RepeatButton)target).Click += delegate(object sender, RoutedEventArgs e)
                    {
                        this.GetSession().CameraSystemScale -= 0.0003f;
                    };
                    return;
                case 21:
                    ((RepeatButton)target).Click += this.OnIncreaseScaleClick;
                    return;
                default:
                    this.contentLoaded = true;
                    return;
            }
        }
    }
}
