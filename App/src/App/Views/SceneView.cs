using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// Written from its callers (SceneCalibrationPanel and SceneControlPanel, which place it in
    /// their markup): the panel's host of the window's scene element and of the session it shows as
    /// its data context. The main window hands its one scene view, which stays in the window's grid,
    /// to both panels, so the element is kept, not shown as content.
    /// </summary>
    public sealed class SceneView : ContentControl
    {
        private FrameworkElement contentElement;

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
            DataContext = session;
        }
    }
}
