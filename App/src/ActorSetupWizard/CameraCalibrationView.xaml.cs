namespace ActorSetupWizard {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;
    using System.Windows.Documents;
    using System.Diagnostics.CodeAnalysis;
    using evveTix.SceneGraph;
    
    /// <summary>
    /// CameraCalibrationView
    /// </summary>
    public sealed class CameraCalibrationView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 45 "..\..\..\..\..\VisualStudio\Windows\Windows\Output\CalibrationEdit.xaml"
        internal CameraSettingsPanel ScenePanel;

        internal CameraSettingsPanel SecondaryPanel;

        internal System.Windows.Controls.Expander CalibrationExpander;

        internal System.Windows.Controls.CheckBox AutoAdjustFovCheckBox;

        internal ActorSetupWizard.ScenePresenterView ScenePresenter;

        #line default
        #line hidden
        
        
        #line 68 "..\..\..\..\..\VisualStudio\Windows\Windows\Output\CalibrationEdit.xaml"
        private System.Windows.Controls.Button MarkGroundButton;

        internal System.Windows.Controls.Expander PositionExpander;

        internal System.Windows.Controls.DockPanel ContentDock;

        private bool contentLoaded;

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraCalibrationView" /> class.
        /// </summary>
        public CameraCalibrationView() {
            this.InitializeComponent();
        }
        
        public static readonly System.Windows.Input.RoutedCommand ResetCameraCommand = new System.Windows.Input.RoutedCommand();

        private ActorModel GetModel() {
            return ((ActorModel)(this.DataContext));
        }
        
        public System.Windows.FrameworkElement GetSceneElement() {
            return this.ScenePresenter.GetViewportElement();
        }
        
        public void SetSceneElement(System.Windows.FrameworkElement element) {
            this.ScenePresenter.SetViewportElement(element);
        }
        
        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs args) {
            this.ScenePresenter.SetViewportContext(this.GetModel());
        }

        public void UpdateDepthCheckBox() {
            if (this.GetModel().Scene.Cameras.Count >= 3 && !this.GetModel().Scene.IsDepthVideo) {
                var cc = this.GetModel().VideoLayout.CameraModelsCombination;
                if ((cc & CameraModelFlags.ModelA) == CameraModelFlags.ModelA && !((cc & CameraModelFlags.ModelB) == CameraModelFlags.ModelB) || (cc & CameraModelFlags.ModelD) == CameraModelFlags.ModelD && !((cc & CameraModelFlags.ModelC) == CameraModelFlags.ModelC)) {
                    this.AutoAdjustFovCheckBox.Visibility = System.Windows.Visibility.Collapsed;
                    this.GetModel().CalibrationSettings.AutoAdjustFOV = false;
                    return;
                }
                this.AutoAdjustFovCheckBox.Visibility = System.Windows.Visibility.Visible;
            }else
            this.AutoAdjustFovCheckBox.Visibility = System.Windows.Visibility.Collapsed;
        }
        private void OnCalibrateClick(object sender, System.Windows.RoutedEventArgs args) {
            if (this.GetModel().IsProcessing) return;
            try {
                this.GetModel().ResetCalibration();
                this.GetModel().Calibrate(true);
            } catch (System.ApplicationException e) {
                string title = ErrorMessages.GetCalibrationErrorTitle();
                string message = e.Message;
                var parentWindow = Window.GetWindow(this);
                Dialogs.ShowError(parentWindow, title, message);
                return;
            }
        }
        private void OnMarkGroundClick(object sender, System.Windows.RoutedEventArgs args) {
            if (this.GetModel().IsGroundMarkedInCurrentFrame) 
                this.GetModel().UnmarkGround();
            else
                this.GetModel().MarkGround();
            
            this.GetModel().Scene.Redraw();
        }
        private void OnResetCalibrationClick(object sender, System.Windows.RoutedEventArgs args) {
            ActorModel h = this.GetModel();
            
            h.ResetCalibration();
            h.Scene.Redraw();
        }           
        private void OnResetPositionClick(object sender, System.Windows.RoutedEventArgs args) {
            ActorModel h = this.GetModel();
            
            h.ResetScenePosition();
            h.Scene.Redraw();
        }
        private void OnAlignSceneClick(object sender, System.Windows.RoutedEventArgs args) {
            this.GetModel().AlignScene(true);
            this.GetModel().Scene.Redraw();
        }

        private void OnScaleDownClick(object sender, System.Windows.RoutedEventArgs args) {
            this.GetModel().CameraSystemScale -= 0.0003f;
        }
        private void OnScaleUpClick(object sender, System.Windows.RoutedEventArgs args) {
            this.GetModel().CameraSystemScale += 0.0003f;
        }

        private void OnRestoreClick(object sender, System.Windows.RoutedEventArgs args) {
            this.GetModel().RestoreCalibration();
        }
        private void OnStoreClick(object sender, System.Windows.RoutedEventArgs args) {
            this.GetModel().StoreCalibration();
        }
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (contentLoaded) return;
            contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(ResourceStrings4.GetString(-1721315565), System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\VisualStudio\Windows\Windows\Output\CalibrationEdit.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocator);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            ((CameraCalibrationView)(target)).DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.OnDataContextChanged);
            return;
            case 2:
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler((object sender, System.Windows.Input.ExecutedRoutedEventArgs args) =>
                {
                    ResetCameraPositionsMode mode = (ResetCameraPositionsMode)args.Parameter;
                    this.GetModel().ResetCameraPositions(mode);
                    this.GetModel().Scene.Redraw();
                });

            return;
            case 3:
            this.ScenePanel = ((CameraSettingsPanel)(target));
            return;
            case 4:
            
            #line 168 "..\..\..\..\..\VisualStudio\Windows\Windows\Output\CalibrationEdit.xaml"
            ((System.Windows.Documents.Hyperlink)(target)).Click += new System.Windows.RoutedEventHandler((object sender, System.Windows.RoutedEventArgs args) =>
                {
                    this.ContentDock.BringIntoView();
                    this.ContentDock.Effect = EffectFactory.CreateHighlightEffect();
                });
            
            #line default
            #line hidden
            return;
            case 5:
            this.SecondaryPanel = ((CameraSettingsPanel)(target));
            return;
            case 6:
            
            #line 181 "..\..\..\..\..\VisualStudio\Windows\Windows\Output\CalibrationEdit.xaml"
            ((System.Windows.Documents.Hyperlink)(target)).Click += new System.Windows.RoutedEventHandler((object sender, System.Windows.RoutedEventArgs args) =>
                {
                    this.CalibrationExpander.IsExpanded = true;
                    this.MarkGroundButton.BringIntoView();
                    this.MarkGroundButton.Effect = EffectFactory.CreateHighlightEffect();
                });
            
            #line default
            #line hidden
            return;
            case 7:
            
            #line 196 "..\..\..\..\..\VisualStudio\Windows\Windows\Output\CalibrationEdit.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnCalibrateClick);
            
            #line default
            #line hidden
            return;
            case 8:
            this.CalibrationExpander = ((System.Windows.Controls.Expander)(target));
            return;
            case 9:
            this.AutoAdjustFovCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 10:
            this.ScenePresenter = ((ActorSetupWizard.ScenePresenterView)(target));
            return;
            case 11:
            this.MarkGroundButton = ((System.Windows.Controls.Button)(target));
            
            #line 208 "..\..\..\..\..\VisualStudio\Windows\Windows\Output\CalibrationEdit.xaml"
            this.MarkGroundButton.Click += new System.Windows.RoutedEventHandler(this.OnMarkGroundClick);
            
            #line default
            #line hidden
            return;
            case 12:
            
            #line 217 "..\..\..\..\..\VisualStudio\Windows\Windows\Output\CalibrationEdit.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnResetCalibrationClick);
            
            #line default
            #line hidden
            return;
            case 13:
            
            #line 222 "..\..\..\..\..\VisualStudio\Windows\Windows\Output\CalibrationEdit.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnRestoreClick);
            
            #line default
            #line hidden
            return;
            case 14:
            
            #line 225 "..\..\..\..\..\VisualStudio\Windows\Windows\Output\CalibrationEdit.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnStoreClick);
            
            #line default
            #line hidden
            return;
            case 15:
            this.PositionExpander = ((System.Windows.Controls.Expander)(target));
            return;
            case 16:
            
            #line 354 "..\..\..\..\..\VisualStudio\Windows\Windows\Output\CalibrationEdit.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnResetPositionClick);
            
            #line default
            #line hidden
            return;
            case 17:
            
            #line 361 "..\..\..\..\..\VisualStudio\Windows\Windows\Output\CalibrationEdit.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnAlignSceneClick);
            
            #line default
            #line hidden
            return;
            case 18:
            
            #line 367 "..\..\..\..\..\VisualStudio\Windows\Windows\Output\CalibrationEdit.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler((object sender, System.Windows.RoutedEventArgs args) =>

                {
                    this.GetModel().AlignScene(false);
                    this.GetModel().Scene.Redraw();
                });
            
            #line default
            #line hidden
            return;
            case 19:
            this.ContentDock = ((System.Windows.Controls.DockPanel)(target));
            return;
            case 20:
            
            #line 22 "..\..\..\..\..\VisualStudio\Windows\Windows\Output\RepeatButtonPlayers.xaml"
            ((System.Windows.Controls.Primitives.RepeatButton)(target)).Click += new System.Windows.RoutedEventHandler(this.OnScaleDownClick);
            
            #line default
            #line hidden
            return;    
            case 21:

            #line 23 "..\..\..\..\..\VisualStudio\Windows\Windows\Output\RepeatButtonPlayers.xaml"
            ((System.Windows.Controls.Primitives.RepeatButton)(target)).Click += new System.Windows.RoutedEventHandler(this.OnScaleUpClick);

            #line default
            #line hidden
            return;            
            }
            this.contentLoaded = true;
        }
    }
    
}
