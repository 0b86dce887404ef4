/*
 * Code-behind for a camera calibration panel whose data context must be a CalibrationViewModel.
 * Every handler reads that view model through GetViewModel. Handlers that change calibration call
 * Scene.oyb afterwards; the scale buttons do not. The same view model is handed to viewportHost
 * when the data context changes, so the embedded viewport's scene requests use it.
 * UpdateCalibrationVisibility decides whether the auto-FOV option is shown and clears its setting
 * when it is not.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.CharacterEditor
{
    /// <summary>
    /// CameraPreviewsComponent.xaml 的互動邏輯
    /// </summary>
    public sealed partial class CameraPreviewsComponent
        : UserControl
    {
        /// <summary>
        /// Handled by OnResetCameraExecuted, which requires the command parameter to be a
        /// ResetCameraPositionsMode.
        /// </summary>
        public static readonly RoutedCommand ResetCameraCommand = new RoutedCommand();

        public CameraPreviewsComponent()
        {
            InitializeComponent();
        }

        private CalibrationViewModel GetViewModel()
        {
            // Direct cast: any other data context type throws InvalidCastException. A null data
            // context makes the callers' member access fail.
            return (CalibrationViewModel)DataContext;
        }

        public System.Windows.FrameworkElement GetViewportElement()
        {
            return viewportHost.GetViewport();
        }

        public void SetViewport(System.Windows.FrameworkElement viewport)
        {
            viewportHost.SetViewport(viewport);
        }

        //(UI) 回應資料內容改變事件
        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            viewportHost.SetScene(GetViewModel());
        }

        //(UI) 視情況隱藏「取消內外鏡動態參數修正」
        public void UpdateCalibrationVisibility()
        {
            // The checkbox is shown only with at least three cameras, non-depth video, and no side
            // having camera 1 without camera 2.
            if (GetViewModel().Scene.Cameras.Count >= 3 && !GetViewModel().Scene.IsDepthVideo)
            {
                var combination = GetViewModel().VideoLayout.CameraModelsCombination;
                // Example: L1|L2|R1 has R1 set but not R2, so the option is hidden and
                // AutoAdjustFOV is forced off.
                if ((combination & CameraModelsCombination.L1) == CameraModelsCombination.L1 &&
                    (combination & CameraModelsCombination.L2) != CameraModelsCombination.L2
                    ||
                    (combination & CameraModelsCombination.R1) == CameraModelsCombination.R1 &&
                    (combination & CameraModelsCombination.R2) != CameraModelsCombination.R2)
                {
                    autoFovCheckBox.Visibility = System.Windows.Visibility.Hidden;
                    GetViewModel().CalibrationSettings.AutoAdjustFOV = false;
                }
                else
                {
                    autoFovCheckBox.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                // This branch only hides the checkbox; it leaves AutoAdjustFOV as it was.
                autoFovCheckBox.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        //(UI) 鏡頭校正
        private void OnCalibrateClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clicks are ignored while a process is running.
            if (GetViewModel().IsProcessing) return;
            try
            {
                // pht runs before pin(true), the same preparation step OnPrepareCalibrationClick
                // performs.
                GetViewModel().pht();
                GetViewModel().pin(true);
            }
            catch (ApplicationException ex)
            {
                // Only ApplicationException is shown to the user as a dialog; other exceptions
                // propagate.
                DialogHelper.abki(Window.GetWindow(this), bth.yrv(), ex.Message);
            }
        }

        //(UI) 鏡頭外參校正偏移量
        private void OnOffsetClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The offset path depends on whether the ground is marked in the current frame.
            if (GetViewModel().IsGroundMarkedInCurrentFrame)
                GetViewModel().phs();
            else
                GetViewModel().phr();
            GetViewModel().Scene.oyb();
        }

        //(UI) 鏡頭系統校正偏移量
        private void OnSystemOffsetClick(object sender, System.Windows.RoutedEventArgs e)
        {
            GetViewModel().phy();
            GetViewModel().Scene.oyb();
        }

        //(UI) 自動調整鏡頭FOV
        private void OnAutoFovClick(object sender, System.Windows.RoutedEventArgs e)
        {
            GetViewModel().phz(true);
            GetViewModel().Scene.oyb();
        }

        private void OnFixedFovClick(object sender, System.Windows.RoutedEventArgs e)
        {
            GetViewModel().phz(false);
            GetViewModel().Scene.oyb();
        }

        //(UI) 調整鏡頭尺寸
        private void OnScaleDownClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each click changes the scale by 0.0003. Nothing here clamps the value.
            GetViewModel().CameraSystemScale -= 0.0003f;
        }

        //(UI) 調整鏡頭尺寸
        private void OnScaleUpClick(object sender, System.Windows.RoutedEventArgs e)
        {
            GetViewModel().CameraSystemScale += 0.0003f;
        }

        private void OnShowResultsClick(object sender, System.Windows.RoutedEventArgs e)
        {
            contentPanel.BringIntoView();
            // Draws attention to the results panel; this code never removes the effect.
            contentPanel.Effect = bog.xcx();
        }

        private void OnShowOffsetClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The expander is opened first so offsetButton is displayed before it is scrolled into
            // view.
            calibrationExpander.IsExpanded = true;
            offsetButton.BringIntoView();
            offsetButton.Effect = bog.xcx();
        }

        private void OnPrepareCalibrationClick(object sender, System.Windows.RoutedEventArgs e)
        {
            GetViewModel().pht();
            GetViewModel().Scene.oyb();
        }

        //(UI) 手動鏡頭校正
        private void OnManualCalibrationClick(object sender, System.Windows.RoutedEventArgs e)
        {
            GetViewModel().phv();
        }

        private void OnGroundClick(object sender, System.Windows.RoutedEventArgs e)
        {
            GetViewModel().phu();
        }

        //(UI) 清除視角距離資料
        private void OnResetCameraExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Unboxing throws if the parameter is null or not a ResetCameraPositionsMode.
            GetViewModel().pim((evveTix.SceneGraph.ResetCameraPositionsMode)e.Parameter);
            GetViewModel().Scene.oyb();

        }
    }
}
