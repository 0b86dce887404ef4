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
    /// Lists MotionTransferProfileItem rows and mirrors the selected row's source and target bone
    /// names into dependency properties, so that they can be bound.
    /// </summary>
    public sealed class BoneMappingPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        /// <summary>
        /// Raised when a row's combo box changes, before the target name is read again.
        /// </summary>
        public System.Action RefreshRequested;
        
        private System.Windows.Controls.ListView boneListView;
        
        private bool contentLoaded;
        
        /// <summary>
        /// Registered without metadata, so both names default to null.
        /// </summary>
        public static readonly System.Windows.DependencyProperty SourceBoneNameProperty = System.Windows.DependencyProperty.Register(LookupStrings.fys(-1053661663), typeof(string), typeof(BoneMappingPanel));
        
        public static readonly System.Windows.DependencyProperty TargetBoneNameProperty = System.Windows.DependencyProperty.Register(LookupStrings.fys(-1053661690), typeof(string), typeof(BoneMappingPanel));
        
        public string SelectedSourceBoneName {
            get {
                return ((string)(this.GetValue(SourceBoneNameProperty)));
            }
            set {
                this.SetValue(SourceBoneNameProperty, value);
            }
        }
        
        public string SelectedTargetBoneName {
            get {
                return ((string)(this.GetValue(TargetBoneNameProperty)));
            }
            set {
                this.SetValue(TargetBoneNameProperty, value);
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(LookupStrings.fys(-1053661461), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 2:
                    this.boneListView = ((System.Windows.Controls.ListView)(target));
                    // An empty selection, or an item of another type, sets both names to null.
                    this.boneListView.SelectionChanged += delegate (object s, SelectionChangedEventArgs a) {
                            evveTix.CharacterAnimation.MotionTransferProfileItem item = this.boneListView.SelectedItem as evveTix.CharacterAnimation.MotionTransferProfileItem;
                            this.SelectedSourceBoneName = item?.SourceBone;
                            this.SelectedTargetBoneName = item?.TargetBone;
                        };
                    return;
                default:
                    this.contentLoaded = true;
                    return;
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                // Combo box inside the item template. RefreshRequested runs first so that
                // listeners can update the item before its target bone is read. The source name is
                // not touched here.
                case 1:
                    ((System.Windows.Controls.ComboBox)(target)).SelectionChanged += delegate (object s, SelectionChangedEventArgs a) {
                            Action action = this.RefreshRequested;
                            action?.Invoke();
                            evveTix.CharacterAnimation.MotionTransferProfileItem item = this.boneListView.SelectedItem as evveTix.CharacterAnimation.MotionTransferProfileItem;
                            this.SelectedTargetBoneName = item?.TargetBone;
                        };
                    break;
            }
        }
    }
}
