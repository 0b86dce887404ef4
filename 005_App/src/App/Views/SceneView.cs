using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// Written from its callers (SceneCalibrationPanel and SceneControlPanel, which place it in
    /// their markup): the panel's host of the window's scene element and of the session it shows.
    /// </summary>
    public sealed class SceneView : ContentControl
    {
        private FrameworkElement contentElement;
        private MotionCaptureSession sceneState;

        public FrameworkElement GetContentElement()
        {
            return contentElement;
        }

        public void SetContentElement(FrameworkElement element)
        {
            contentElement = element;
        }

        public void SetSceneState(MotionCaptureSession session)
        {
            sceneState = session;
        }
    }
}
