/*
 * Hosts the calibration scene view and forwards user actions to the CalibrationViewModel held in
 * DataContext. A data context change hands the view model to the scene view. The frame-step
 * buttons move through the open video. Two routed commands either reset camera positions or switch
 * the calibration settings to a debug script. The reset and load handlers redraw the scene after
 * changing the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using evveTix.SceneGraph;

namespace App.CharacterEditor
{
    public sealed partial class CalibrationPanel : UserControl
    {
        public CalibrationPanel()
        {
            InitializeComponent();
        }

        #region routed commands

        public static readonly RoutedCommand ResetCameraPositionsCommand
            = new RoutedCommand();

        public static readonly RoutedCommand DebugCalibrationScriptCommand
            = new RoutedCommand();

        #endregion

        private CalibrationViewModel ViewModel
        {
            get
            {
                // A direct cast gives null when no context is set, but throws an
                // InvalidCastException if the context is any other type.
                return (CalibrationViewModel)DataContext;
            }
        }


        public FrameworkElement GetSceneElement()
        {
            return sceneView.GetViewport();
        }


        public void SetSceneElement(FrameworkElement element)
        {
            sceneView.SetViewport(element);
        }


        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.sceneView.SetScene(ViewModel);
        }

        private void PriorFrameButton_Click(object sender, RoutedEventArgs e)
        {
            // Stepping is skipped when there is no view model, while processing, or when no video
            // is open. Only ApplicationException is caught, and its message is shown in an error
            // dialog owned by this panel's window; other exceptions propagate.
            if (ViewModel == null
                || ViewModel.IsProcessing
                || !ViewModel.IsVideoOpen)
            {
                return;
            }

            try
            {
                ViewModel.StepOnePriorVideoFrame(true);
            }
            catch (ApplicationException ex)
            {
                var window = Window.GetWindow(this);
                var caption = MessageCaptions.GetErrorCaption();
                var message = ex.Message;
            
                DialogHelper.ShowError(window, caption, message);
            }
        }

        private void NextFrameButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same guard and error handling as the prior-frame step, but moves forward
            // one frame.
            if (ViewModel == null
                || ViewModel.IsProcessing
                || !ViewModel.IsVideoOpen)
            {
                return;
            }

            try
            {
                ViewModel.StepOneNextVideoFrame(true);
            }
            catch (ApplicationException ex)
            {
                var window = Window.GetWindow(this);
                var caption = MessageCaptions.GetErrorCaption();
                var message = ex.Message;
                DialogHelper.ShowError(window, caption, message);
            }
        }

        private void ResetCameraPositions_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Unboxes the command parameter, so it must be a ResetCameraPositionsMode; null or any
            // other type throws. The random flag is true only for Random, and the scene is
            // invalidated afterwards so it redraws.
            var mode = (ResetCameraPositionsMode)e.Parameter;
            ViewModel.ResetCameraPositions(mode);
            ViewModel.SetRandomCameraPositions(mode == ResetCameraPositionsMode.Random);
            ViewModel.Scene.InvalidateVisual();
        }

        private void DebugCalibrationScript_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            int scriptIndex;
            // The parameter is cast to string and parsed as the script index; for example "2"
            // selects index 2, while a missing or non-numeric value falls back to 0.
            if (!int.TryParse((string)e.Parameter, out scriptIndex))
            {
                scriptIndex = 0;
            }
            // Installs the chosen debug script, then sets the override and fine-stage flags and
            // turns off the old algorithm.
            ViewModel.CalibrationSettings.DebugCalibrationSolverCalibrationScriptKinect =
                evveTix.MotionCapture.CalibrationSettings.DebugGetCalibrationSolverCalibrationScriptKinect(scriptIndex);
            ViewModel.CalibrationSettings.DebugCalibrationSolverOverrideCalibrationScript = true;
            ViewModel.CalibrationSettings.DebugCalibrationStageFine = true;
            ViewModel.CalibrationSettings.UseOldCalibrationAlgorithmKinect = false;
        }

        private void LoadCoarseButton_Click(object sender, RoutedEventArgs e)
        {
            // The coarse button passes false and the fine button passes true; both redraw the
            // scene afterwards.
            ViewModel.RequestModalCalibration(false);
            ViewModel.Scene.InvalidateVisual();
        }

        private void LoadFineButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.RequestModalCalibration(true);
            ViewModel.Scene.InvalidateVisual();
        }

    }
}
