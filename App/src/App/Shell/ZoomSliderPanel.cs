using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace App.Shell
{
    public sealed class ZoomSliderPanel : UserControl, System.Windows.Markup.IComponentConnector
    {
        private ToggleButton CameraAdjustToggle;
        private ContextMenu CameraAdjust;
        private Slider CameraAdjustValue;

        public ZoomSliderPanel()
        {
            this.InitializeComponent();
        }

        void OnAdjustValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.CameraAdjustToggle.IsChecked = false;
        }

        private void OnAdjustDragCompleted(object sender, DragCompletedEventArgs e)
        {
            this.CameraAdjust.IsOpen = false;
        }

        private bool contentLoaded = false;

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings4.GetString(913233216), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0"), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.CameraAdjustToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    return;

                case 2:
                    this.CameraAdjust = ((System.Windows.Controls.ContextMenu)(target));
                    return;

                case 3:
                    this.CameraAdjustValue = ((System.Windows.Controls.Slider)(target));
                    this.CameraAdjustValue.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.OnAdjustValueChanged);
                    this.CameraAdjustValue.AddHandler(System.Windows.Controls.Primitives.Thumb.DragCompletedEvent,
                         (System.Windows.Controls.Primitives.DragCompletedEventHandler)(this.OnAdjustDragCompleted));
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
