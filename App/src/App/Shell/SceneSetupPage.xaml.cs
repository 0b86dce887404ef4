using evveTix.SceneGraph;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace App.Shell
{
    public sealed class SceneCameraPanel : UserControl, System.Windows.Markup.IComponentConnector
    {
        internal CameraSettingsPanel LeftCameraPanel;
        internal CameraSettingsPanel RightCameraPanel;
        internal Expander DepthExpander;
        internal CheckBox DepthVideoCheckBox;
        internal DockPanel HighlightPanel;

        public SceneCameraPanel()
        {
            this.InitializeComponent();
        }

        public static readonly RoutedCommand ResetCamerasCommand = new RoutedCommand();

        private AnimationViewModel GetViewModel()
        {
            return (AnimationViewModel)this.DataContext;
        }

        public void UpdateDepthVisibility()
        {
            if (GetViewModel().Scene.Cameras.Count < 3 || GetViewModel().Scene.IsDepthVideo)
                this.DepthVideoCheckBox.Visibility = System.Windows.Visibility.Collapsed;
            else
                this.DepthVideoCheckBox.Visibility = System.Windows.Visibility.Visible;
        }

        private void OnProcessButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.GetViewModel().IsProcessing)
                return;
            try
            {
                GetViewModel().rtn();
                GetViewModel().rug(true);
            }
            catch (ApplicationException ex)
            {
                var mw = Window.GetWindow(this);
                Dialogs.kfg(mw, asw.qcw(), ex.Message);
            }
        }

        private void OnGroundButtonClick(object sender, RoutedEventArgs e)
        {
            if (GetViewModel().IsGroundMarkedInCurrentFrame)
                GetViewModel().rtm();
            else
                GetViewModel().rtl();

            GetViewModel().Scene.ukx();
        }

        private void OnResetCamerasExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var mode = (ResetCameraPositionsMode)e.Parameter;

            GetViewModel().ruf(mode);
            GetViewModel().Scene.ukx();
        }


        private void OnScaleDownClick(object sender, RoutedEventArgs e)
        {
            GetViewModel().CameraSystemScale -= 0.0003f;
        }

        private void OnScaleUpClick(object sender, RoutedEventArgs e)
        {
            GetViewModel().CameraSystemScale += 0.0003f;
        }

        private void OnHyperlinkRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            var hyperlink = (System.Windows.Documents.Hyperlink)sender;
            string url = hyperlink.NavigateUri.ToString();
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
            e.Handled = true;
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
            System.Uri resourceLocater = new System.Uri(ResourceLookup.tid(913241349), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventHandler(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0"), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnResetCamerasExecuted);
                    return;

                case 2:
                    this.LeftCameraPanel = (CameraSettingsPanel)(target);
                    return;

                case 3:
                    ((System.Windows.Documents.Hyperlink)(target)).Click += new System.Windows.RoutedEventHandler((object sender, System.Windows.RoutedEventArgs e) =>
                    {
                        this.HighlightPanel.Effect = new DropShadowEffect() { Color = Colors.Gold, ShadowDepth = 0, BlurRadius = 7 };
                        cytaRia.DelegateHelper.InvokeAsync(
                       () =>
                       {
                           Dispatcher.Invoke(
                               new System.Action(ClearHighlight), null);
                       },
                       TimeSpan.FromSeconds(5));
                        return;
                    });
                    return;

                case 4:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnProcessButtonClick);
                    return;

                case 5:
                    this.RightCameraPanel = (CameraSettingsPanel)(target);
                    return;

                case 6:
                    ((System.Windows.Documents.Hyperlink)(target)).RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(this.OnHyperlinkRequestNavigate);
                    return;

                case 7:
                    this.DepthExpander = ((System.Windows.Controls.Expander)(target));
                    return;

                case 8:
                    this.DepthVideoCheckBox = ((System.Windows.Controls.CheckBox)(target));
                    return;

                case 9:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnGroundButtonClick);
                    return;

                case 10:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler((object sender, System.Windows.RoutedEventArgs e) =>
                    {
                        this.GetViewModel().rtn();
                        this.GetViewModel().Scene.ukx();
                        return;
                    });
                    return;

                case 11:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler((object sender, System.Windows.RoutedEventArgs e) =>
                    {
                        this.GetViewModel().rtp();
                        return;
                    });
                    return;

                case 12:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler((object sender, System.Windows.RoutedEventArgs e) =>
                    {
                        this.GetViewModel().rto();
                        return;
                    });
                    return;

                case 13:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler((object sender, System.Windows.RoutedEventArgs e) =>
                    {
                        this.GetViewModel().rts();
                        this.GetViewModel().Scene.ukx();
                        return;
                    });
                    return;

                case 14:
                    this.HighlightPanel = ((System.Windows.Controls.DockPanel)(target));
                    return;

                case 15:
                    ((System.Windows.Controls.Primitives.RepeatButton)(target)).Click += new System.Windows.RoutedEventHandler(this.OnScaleDownClick);
                    return;

                case 16:
                    ((System.Windows.Controls.Primitives.RepeatButton)(target)).Click += new System.Windows.RoutedEventHandler(this.OnScaleUpClick);
                    return;
            }
            this.contentLoaded = true;
        }

        private void ClearHighlight()
        {
            this.HighlightPanel.Effect = null;
        }
    }
}
