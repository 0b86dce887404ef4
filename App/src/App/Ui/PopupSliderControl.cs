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
    /// Toggle button whose slider sits in a context menu.
    /// </summary>
    public sealed class PopupSliderControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        private System.Windows.Controls.Primitives.ToggleButton toggleButton;
        
        private System.Windows.Controls.ContextMenu popupMenu;
        
        private System.Windows.Controls.Slider slider;
        
        private bool contentLoaded;
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings4.GetString(-1053681348), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 1:
                    this.toggleButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    return;
                case 2:
                    this.popupMenu = ((System.Windows.Controls.ContextMenu)(target));
                    return;
                case 3:
                    this.slider = ((System.Windows.Controls.Slider)(target));
                    // Every value change unchecks the toggle button, whether it comes from
                    // dragging, keys or code.
                    this.slider.ValueChanged += delegate (object s, RoutedPropertyChangedEventArgs<double> a) {
                            this.toggleButton.IsChecked = false;
                        };
                    return;
            }
            this.contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                // This id comes from a template, so each templated Thumb gets this handler. Only a
                // finished thumb drag closes the menu. Clicking the track without dragging leaves
                // it open.
                case 4:
                    ((System.Windows.Controls.Primitives.Thumb)(target)).DragCompleted += delegate (object s, System.Windows.Controls.Primitives.DragCompletedEventArgs a) {
                            this.popupMenu.IsOpen = false;
                        };
                    break;
            }
        }
    }
}
