/*
 * Hosts a camera field-of-view panel whose markup binds to a CameraModel. The constructor stores
 * the model in a private field and also makes it the DataContext, so the bindings and the click
 * handlers act on the same object. Connect wires two repeat buttons to handlers that lower or
 * raise CameraFov by 0.1 through GetCameraModel. The IPanelHost members return fixed values or do
 * nothing.
 */
using System;
using System.Windows;
namespace Viewer
{
    public sealed partial class CameraZoomPanel : PageBase, System.Windows.Markup.IComponentConnector, IPanelHost
    {
        private bool contentLoaded;
        private CameraModel cameraModel;
        internal CameraZoomPanel(CameraModel cameraModel)
            : this()
        {
            // The chained parameterless constructor runs first. The same model then goes to both
            // the field and DataContext.
            CameraModel dataContext = cameraModel;
            this.SetCameraModel(cameraModel);
            this.DataContext = dataContext;
        }
        internal CameraModel GetCameraModel()
        {
            return this.cameraModel;
        }
        private void SetCameraModel(CameraModel model)
        {
            this.cameraModel = model;
        }
        string IPanelHost.__n911f84297c4fece43f0867b7()
        {
            return ResourceStrings4.GetString(1188200606);
        }
        bool IPanelHost.__n69598e7c46d30a278f600001()
        {
            return true;
        }
        void IPanelHost.__ndb22cc46f73736e2d037fd1a()
        {
        }
        IPanelHost IPanelHost.__n213f4e303d6bc9a26589d593()
        {
            // Returns null, so this panel hands back no further host.
            return null;
        }
        bool IPanelHost.__n79cbc5529b28ca1331ef6fb5()
        {
            return true;
        }
        /// <summary>
        /// Handlers passed here and to the next member are not kept, so subscriptions have no
        /// effect.
        /// </summary>
        void IPanelHost.__nb659383b05e6dc044c25180f(System.EventHandler handler)
        {
        }
        void IPanelHost.__ncfa6e8081a9fda3be9e28a95(System.EventHandler handler)
        {
        }
        void IPanelHost.__n1b9e7369761dcbf4072df0e2()
        {
        }
        private void OnDecreaseFovClick(object sender, RoutedEventArgs e)
        {
            // RepeatButton raises Click again and again while held, so one press can step many
            // times. No bound is applied here: for example, three steps down from 1.0 give about
            // 0.7 in floating point.
            this.GetCameraModel().CameraFov -= 0.1;
        }
        private void OnIncreaseFovClick(object sender, RoutedEventArgs e)
        {
            // Mirrors the decrease handler with the same fixed 0.1 step and no bound checked in
            // this class.
            this.GetCameraModel().CameraFov += 0.1;
        }
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(1188200635), UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((System.Windows.Controls.Primitives.RepeatButton)target).Click += new System.Windows.RoutedEventHandler(this.OnDecreaseFovClick);
                    return;
                case 2:
                    ((System.Windows.Controls.Primitives.RepeatButton)target).Click += new System.Windows.RoutedEventHandler(this.OnIncreaseFovClick);
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
