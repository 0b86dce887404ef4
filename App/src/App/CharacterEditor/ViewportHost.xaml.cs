/*
 * Code-behind that holds a viewport element and a CalibrationViewModel set from outside. It
 * answers a scene request event with both.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.CharacterEditor
{
    /// <summary>
    /// ViewportHost.xaml 的互動邏輯
    /// </summary>
    public sealed partial class ViewportHost : UserControl
    {
        private FrameworkElement viewport;

        private CalibrationViewModel scene;

        public ViewportHost()
        {
            InitializeComponent();
        }

        public FrameworkElement GetViewport()
        {
            return viewport;
        }

        public void SetViewport(FrameworkElement value)
        {
            viewport = value;
        }

        public CalibrationViewModel GetScene()
        {
            return scene;
        }

        public void SetScene(CalibrationViewModel value)
        {
            scene = value;
        }

        private void OnSceneRequested(object sender, SceneView.SceneEventArgs e)
        {
            // GetScene must have been set first, as CameraPreviewsComponent does on data context
            // change, or this throws. pnb runs before the viewport and scene are handed to the
            // event arguments.
            GetScene().pnb();
            e.afbu(GetViewport());
            e.Scene = GetScene().Scene;
        }
    }
}
