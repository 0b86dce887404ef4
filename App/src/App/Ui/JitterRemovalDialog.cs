namespace App.Ui {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Security.Policy;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Threading;
    using System.Windows.Xps.Serialization;
    using ToolBar = System.Windows.Controls.ToolBar;
    
    
    /// <summary>
    /// Dialog for JitterRemovalOptions. The controls bind to the options object through
    /// DataContext.
    /// </summary>
    public sealed class JitterRemovalDialog : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        private evveTix.MotionCapture.JitterRemovalOptions options;
        
        internal System.Windows.Controls.Slider SliderOne;
        
        internal System.Windows.Controls.Slider SliderTwo;
        
        internal System.Windows.Controls.Slider SliderThree;
        
        internal System.Windows.Controls.Slider SliderFour;
        
        internal System.Windows.Controls.Slider SliderFive;
        
        internal System.Windows.Controls.Slider SliderSix;
        
        private bool contentLoaded;
        
        /// <summary>
        /// Options
        /// </summary>
        public evveTix.MotionCapture.JitterRemovalOptions GetOptions() {
            return this.options;
        }
        
        /// <summary>
        /// Options
        /// </summary>
        public void SetOptions(evveTix.MotionCapture.JitterRemovalOptions value) {
            // Field and DataContext always change together, so GetOptions returns the object the
            // controls show.
            this.options = value;
            this.DataContext = value;
        }
        
        private void OKButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Setting DialogResult requires the window to have been shown with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }
        
        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.DialogResult = false;
            this.Close();
        }
        
        /// <summary>
        /// Replaces the options with a new default object instead of editing the current one. After
        /// Reset, GetOptions returns the new object, and the previous object no longer backs the
        /// controls.
        /// </summary>
        private void ResetButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.SetOptions(new evveTix.MotionCapture.JitterRemovalOptions());
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(LookupStrings.fys(-1053684989), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // The six sliders are only stored here. Only the three buttons get handlers.
            switch (connectionId) {
                case 1:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ResetButton_Click);
                    return;
                case 2:
                    this.SliderOne = ((System.Windows.Controls.Slider)(target));
                    return;
                case 3:
                    this.SliderTwo = ((System.Windows.Controls.Slider)(target));
                    return;
                case 4:
                    this.SliderThree = ((System.Windows.Controls.Slider)(target));
                    return;
                case 5:
                    this.SliderFour = ((System.Windows.Controls.Slider)(target));
                    return;
                case 6:
                    this.SliderFive = ((System.Windows.Controls.Slider)(target));
                    return;
                case 7:
                    this.SliderSix = ((System.Windows.Controls.Slider)(target));
                    return;
                case 8:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OKButton_Click);
                    return;
                case 9:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.CancelButton_Click);
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
