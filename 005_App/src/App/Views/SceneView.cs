using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// Written from its callers (SceneCalibrationPanel and SceneControlPanel, which place it in
    /// their markup): the panel's host of the window's scene element, shown as its content, with the
    /// session it shows as its data context.
    /// </summary>
    public sealed class SceneView : ContentControl
    {
        public FrameworkElement GetContentElement()
        {
            return Content as FrameworkElement;
        }

        public void SetContentElement(FrameworkElement element)
        {
            Content = element;
        }

        public void SetSceneState(MotionCaptureSession session)
        {
            DataContext = session;
        }
    }
}
