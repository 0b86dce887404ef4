/*
 * Hosts the motion-capture viewport and turns button clicks, menu items and routed commands into
 * calls on the MocapContext held in DataContext. Each time DataContext changes, the new context is
 * handed to the viewport host. Most handlers read the context again through GetMocapContext,
 * change it, and then invalidate its Scene so the view redraws.
 */
namespace ActorWardrobe
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using evveTix.MotionCapture;
    using evveTix.SceneGraph;

    public sealed partial class CaptureControl : System.Windows.Controls.UserControl {

        /// <summary>
        /// Static, so every CaptureControl shares this one command object.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand ResetCameraPositionsCommand = new System.Windows.Input.RoutedCommand();

        public static readonly System.Windows.Input.RoutedCommand CalibrationCommand = new System.Windows.Input.RoutedCommand();

        public CaptureControl() {
            InitializeComponent();
        }

        /// <summary>
        /// A null DataContext yields null, but an object of any other type makes the cast throw.
        /// </summary>
        private MocapContext GetMocapContext() {
            return (MocapContext)this.DataContext;
        }

        public FrameworkElement GetViewportElement() {
            return this.viewportHost.GetViewportElement();
        }

        public void AttachViewport(FrameworkElement element) {
            this.viewportHost.AttachViewport(element);
        }

        /// <summary>
        /// The viewport host keeps its own reference, so it must be updated whenever the context is
        /// replaced, including when it becomes null.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            this.viewportHost.SetMocapContext(GetMocapContext());
        }

        private void StartCalibrationButton_Click(object sender, RoutedEventArgs e) {
            // Ignores the click when there is no context, work is still running, or no video is
            // open.
            if (GetMocapContext() == null || GetMocapContext().IsProcessing || !GetMocapContext().IsVideoOpen) {
                return;
            }
            try {
                GetMocapContext().TryStartCalibration(true);
            } catch (ApplicationException ex) {
                // Only ApplicationException is shown in an error dialog; any other exception
                // propagates.
                MessageDialogs.ShowError(Window.GetWindow(this), UiText.ErrorCaption(), ex.Message);
            }
        }

        private void StartKinectCalibrationButton_Click(object sender, RoutedEventArgs e) {
            if (GetMocapContext() == null || GetMocapContext().IsProcessing || !GetMocapContext().IsVideoOpen) {
                return;
            }
            try {
                GetMocapContext().TryStartKinectCalibration(true);
            } catch (ApplicationException ex) {
                MessageDialogs.ShowError(Window.GetWindow(this), UiText.ErrorCaption(), ex.Message);
            }
        }

        private void ResetCameraPositions_Execute(object sender, ExecutedRoutedEventArgs e) {
            ResetCameraPositionsMode mode = (ResetCameraPositionsMode)e.Parameter;
            GetMocapContext().ResetCameraPositions(mode);
            // The argument is true only for Random mode.
            GetMocapContext().RequestCapture(mode == ResetCameraPositionsMode.Random);
            GetMocapContext().Scene.Invalidate();
        }

        private void DebugCalibrationStage_Execute(object sender, ExecutedRoutedEventArgs e) {
            int stage;
            // A null or non-numeric parameter falls back to stage 0; for example "abc" gives 0.
            if (!int.TryParse((string)e.Parameter, out stage)) {
                stage = 0;
            }
            GetMocapContext().CalibrationSettings.DebugCalibrationSolverCalibrationScriptKinect = CalibrationSettings.DebugGetCalibrationSolverCalibrationScriptKinect(stage);
            GetMocapContext().CalibrationSettings.DebugCalibrationSolverOverrideCalibrationScript = true;
            GetMocapContext().CalibrationSettings.DebugCalibrationStageFine = true;
            GetMocapContext().CalibrationSettings.UseOldCalibrationAlgorithmKinect = false;
        }

        private void MocapAlgorithmKinectContourTrackingMenuItem_Click(object sender, RoutedEventArgs e) {
            // Passes true here, while the default menu item passes false.
            GetMocapContext().ClearGroundMarkers(true);
            GetMocapContext().Scene.Invalidate();
        }

        private void MocapAlgorithmKinectDefaultMenuItem_Click(object sender, RoutedEventArgs e) {
            GetMocapContext().ClearGroundMarkers(false);
            GetMocapContext().Scene.Invalidate();
        }
    }
}
