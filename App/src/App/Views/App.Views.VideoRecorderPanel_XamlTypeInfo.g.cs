namespace App.Views {
    /// <summary>
    /// SceneControlPanel2 : System.Windows.Controls.UserControl, 
    ///  System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    /// </summary>
    public sealed class SceneControlPanel2 : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        #region Fields
        readonly System.Windows.Input.RoutedCommand matchDirectionCommand;
        
        readonly System.Windows.Input.RoutedCommand resetPoseCommand;

        
        readonly System.Windows.Input.RoutedCommand attachSensorCommand;

        bool _contentLoaded;
        
        #endregion
        
        public SceneControlPanel2() {
            this.InitializeComponent();
            CreateCommand(out this.matchDirectionCommand, this.OnMatchDirection);
            CreateCommand(out this.resetPoseCommand, this.OnResetPose);
            CreateCommand(out this.attachSensorCommand, (sender, e) =>
                {
                    evveTix.MotionCapture.GyroSensor gyro = ((evveTix.MotionCapture.GyroSensor)(e.Parameter));
                    if ((gyro.IsMatchedToWorld && gyro.IsAttached)) {
                        gyro.CaptureCalibration();
                        GetSession().TrackWithGyro(gyro, false);
                    }
                    else {
                        System.Console.Beep();
                    }
                });
        }
        
        private void CreateCommand(out System.Windows.Input.RoutedCommand command, System.Windows.Input.ExecutedRoutedEventHandler handler) {
            command = new System.Windows.Input.RoutedCommand();
            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(command, handler));
        }
        
        private MotionCaptureSession GetSession() {
            return ((MotionCaptureSession)(this.DataContext));
        }
        
        public System.Windows.Input.ICommand MatchDirectionCommand {
            get {
                SceneControlPanel2 _this = this;
                return _this.matchDirectionCommand;
            }
        } 

        public System.Windows.Input.ICommand ResetPoseCommand {
            get {
                SceneControlPanel2 _this = this;
                return _this.resetPoseCommand;
            }
        } 
        
        public System.Windows.Input.ICommand AttachSensorCommand {
            get {
                SceneControlPanel2 _this = this;
                return _this.attachSensorCommand;
            }
        }
        
        private void OnMatchDirection(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            evveTix.Optics.Camera camera = default(evveTix.Optics.Camera);
            evveTix.MotionCapture.GyroSensor gyro = ((evveTix.MotionCapture.GyroSensor)(e.Parameter));
            camera = this.GetSession().Scene.Cameras[this.GetSession().Scene.CurrentCameraIndex];
            if (gyro.MatchToWorldInverted(camera.Direction)) {
                this.GetSession().Scene.abov();
            }
            else {
                global::MessageDialog.ShowWarning(System.Windows.Window.GetWindow(this), ResourceStrings4.GetString(-194588522), ResourceStrings4.GetString(-194588482));
            }
        }
        
        private void OnResetPose(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            evveTix.Optics.Camera camera = default(evveTix.Optics.Camera);
            if (evveTix.CharacterAnimation.Pose3D.IsSamePoseExcludingTranslation(this.GetSession().CurrentMocapFrame.ajkp, this.GetSession().Character3D.TPose)) {
                global::MessageDialog.ShowWarning(System.Windows.Window.GetWindow(this), ResourceStrings4.GetString(-194588522), ResourceStrings4.GetString(-194587886));
                return;
            }
            evveTix.MotionCapture.GyroSensor gyro = ((evveTix.MotionCapture.GyroSensor)(e.Parameter));
            camera = this.GetSession().Scene.Cameras[this.GetSession().Scene.CurrentCameraIndex];
            if (gyro.MatchToWorldAtSlot(camera.Position)) {
                this.GetSession().Scene.abov();
            }
            else {
                global::MessageDialog.ShowWarning(System.Windows.Window.GetWindow(this), ResourceStrings4.GetString(-194588522), ResourceStrings4.GetString(-194587795));
            }
        }
        
        private void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            this.GetSession().Scene.abov();
        }
        
        private void OnColorChanged(object sender, System.EventArgs e) {
            this.GetSession().Scene.abov();
        }
        
        private void OnCheckBoxClick(object sender, System.Windows.RoutedEventArgs e) {
            this.GetSession().Scene.abov();
        }
        
        private void OnOtherSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            this.GetSession().Scene.abov();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this._contentLoaded) {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings4.GetString(-194587673), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            this._contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            ((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OnSelectionChanged);
            break;
            
            case 2:
            ((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OnOtherSelectionChanged);
            break;
            
            case 3:
            ((ColorPickerControl)(target)).AddColorChanged(new System.EventHandler(this.OnColorChanged));
            break;
            
            case 4:
            ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.OnCheckBoxClick);
            break;
            
            case 5:
            ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(
            (object sender, System.Windows.RoutedEventArgs e) =>
            {
                this.GetSession().Scene.abov();
            }
            );
            break;
            }
        }
    }
}
