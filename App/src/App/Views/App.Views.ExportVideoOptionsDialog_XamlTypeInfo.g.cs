namespace App.Views {
    /// <summary>
    /// ExportOptionsWindow : System.Windows.Window, 
    ///  System.Windows.Markup.IComponentConnector
    /// </summary>
    public sealed class ExportOptionsWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        #region Fields

        bool supportsRecenter;
        
        float framesPerSecond;
        
        internal System.Windows.Controls.CheckBox recenterCheckBox;
        
        System.Windows.Controls.CheckBox exportCamerasCheckBox;
        
        System.Windows.Controls.CheckBox storeTranslationCheckBox;
        
        System.Windows.Controls.ContentPresenter contentPresenter;
 
        bool _contentLoaded;


        #endregion
        
        public ExportOptionsWindow(bool supportsRecenter) {
            this.supportsRecenter = supportsRecenter;
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Dependency Property for <see cref="RecenterCoordinates"/>
        /// </summary>
        public static readonly System.Windows.DependencyProperty RecenterCoordinatesProperty = System.Windows.DependencyProperty.Register(ResourceStrings4.GetString(-194590015), typeof(bool), typeof(ExportOptionsWindow));
        
        /// <summary>
        /// Dependency Property for <see cref="TPoseInFirstFrame"/>
        /// </summary>
        public static readonly System.Windows.DependencyProperty TPoseInFirstFrameProperty = System.Windows.DependencyProperty.Register(ResourceStrings4.GetString(-194589973), typeof(bool), typeof(ExportOptionsWindow));
        
        /// <summary>
        /// Dependency Property for <see cref="ExportCameras"/>
        /// </summary>
        public static readonly System.Windows.DependencyProperty ExportCamerasProperty = System.Windows.DependencyProperty.Register(ResourceStrings4.GetString(-194589965), typeof(bool), typeof(ExportOptionsWindow));
        
        /// <summary>
        /// Dependency Property for <see cref="ExportFramesPerSecond"/>
        /// </summary>
        public static readonly System.Windows.DependencyProperty ExportFramesPerSecondProperty = System.Windows.DependencyProperty.Register(ResourceStrings4.GetString(-194591481), typeof(float), typeof(ExportOptionsWindow), new System.Windows.PropertyMetadata((float)1), (new System.Windows.ValidateValueCallback(ValidateFramesPerSecond)));
        
        /// <summary>
        /// Dependency Property for <see cref="LoopAnimation"/>
        /// </summary>
        public static readonly System.Windows.DependencyProperty LoopAnimationProperty = System.Windows.DependencyProperty.Register(ResourceStrings4.GetString(-194591453), typeof(bool), typeof(ExportOptionsWindow), ((System.Windows.PropertyMetadata)(new System.Windows.UIPropertyMetadata(new System.Windows.PropertyChangedCallback(OnLoopAnimationChanged)))));
        
        /// <summary>
        /// Dependency Property for <see cref="StoreRemovedTranslationToRoot"/>
        /// </summary>
        public static readonly System.Windows.DependencyProperty StoreRemovedTranslationToRootProperty = System.Windows.DependencyProperty.Register(ResourceStrings4.GetString(-194591433), typeof(bool), typeof(ExportOptionsWindow));
        
        public System.Windows.UIElement GetContent() {
            ExportOptionsWindow _this = this;
            return ((System.Windows.UIElement)(_this.contentPresenter.Content));
        }
        
        public void SetContent(System.Windows.UIElement value) {
            ExportOptionsWindow _this = this;
            _this.contentPresenter.Content = value;
        }
        
        public bool RecenterCoordinates {
            get {
                return ((bool)(this.GetValue(ExportOptionsWindow.RecenterCoordinatesProperty)));
            }
            set {
                this.SetValue(ExportOptionsWindow.RecenterCoordinatesProperty, value);
            }
        }
        
        public bool TPoseInFirstFrame {
            get {
                return ((bool)(this.GetValue(ExportOptionsWindow.TPoseInFirstFrameProperty)));
            }
            set {
                this.SetValue(ExportOptionsWindow.TPoseInFirstFrameProperty, value);
            }
        }
        
        public bool ExportCameras {
            get {
                return ((bool)(this.GetValue(ExportOptionsWindow.ExportCamerasProperty)));
            }
            set {
                this.SetValue(ExportOptionsWindow.ExportCamerasProperty, value);
            }
        }
        
        public float ExportFramesPerSecond {
            get {
                return ((float)(this.GetValue(ExportOptionsWindow.ExportFramesPerSecondProperty)));
            }
            set {
                this.SetValue(ExportOptionsWindow.ExportFramesPerSecondProperty, value);
            }
        }
        
        private static bool ValidateFramesPerSecond(object value) {
            object _v = value;
            return ((float)(_v) > 0);
        }
        
        public bool IsExportCamerasEnabled() {
            ExportOptionsWindow _this = this;
            return _this.exportCamerasCheckBox.IsEnabled;
        }
        
        public void SetExportCamerasEnabled(bool value) {
            this.exportCamerasCheckBox.IsEnabled = value;
            if ((!value)) {
                this.ExportCameras = false;
            }
        }
        
        public float GetFramesPerSecond() {
            ExportOptionsWindow _this = this;
            return _this.framesPerSecond;
        }
        
        public void SetFramesPerSecond(float value) {
            this.framesPerSecond = value;
        }
        
        private void OnResetFramesPerSecondClick(object sender, System.Windows.RoutedEventArgs e) {
            this.ExportFramesPerSecond = this.GetFramesPerSecond();
        }
        
        public bool LoopAnimation {
            get {
                return ((bool)(this.GetValue(ExportOptionsWindow.LoopAnimationProperty)));
            }
            set {
                this.SetValue(ExportOptionsWindow.LoopAnimationProperty, value);
                OnLoopAnimationChanged(this, value);
            }
        }
        
        private static void OnLoopAnimationChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
            bool value = default(bool);
            ExportOptionsWindow window = (d as ExportOptionsWindow);
            value = ((bool)(e.NewValue));
            bool newValue = value;
            OnLoopAnimationChanged(window, newValue);
        }
        
        private static void OnLoopAnimationChanged(ExportOptionsWindow window, bool loop) {
            ExportOptionsWindow _this = window;
            _this.storeTranslationCheckBox.IsEnabled = loop ? _this.supportsRecenter : false;
            window.recenterCheckBox.IsEnabled = !loop;
            window.StoreRemovedTranslationToRoot = window.storeTranslationCheckBox.IsEnabled;
            if (loop) {
                window.RecenterCoordinates = false;
            }
        }
        
        public bool StoreRemovedTranslationToRoot {
            get {
                return ((bool)(this.GetValue(ExportOptionsWindow.StoreRemovedTranslationToRootProperty)));
            }
            set {
                this.SetValue(ExportOptionsWindow.StoreRemovedTranslationToRootProperty, value && supportsRecenter && LoopAnimation);
            }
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
            System.Uri resourceLocater = new System.Uri(ResourceStrings4.GetString(-194591381), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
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
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(
            (object sender, System.Windows.RoutedEventArgs e) =>
            {
                ((System.Windows.Controls.Button)(sender)).Focus();
                if ((!zensaNix.ControlHelper.HasValidationError(this, true))) {
                    this.DialogResult = true;
                }
            }
            );
            return;

            case 2:
            this.recenterCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;

            case 3:
            this.exportCamerasCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;

            case 4:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnResetFramesPerSecondClick);
            return;

            case 5:
            this.storeTranslationCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;

            case 6:
            this.contentPresenter = ((System.Windows.Controls.ContentPresenter)(target));
            return;
            
            }
            this._contentLoaded = true;
        }
    }
}
