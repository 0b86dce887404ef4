namespace App.Ui {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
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
    /// Loading page with a spinner and a cancel button. The outcome stays unset until
    /// ReportResult's update runs on the UI thread.
    /// </summary>
    internal sealed class BackgroundLoaderView : PageBase, System.Windows.Markup.IComponentConnector, IPageHost {
        
        private readonly int loaderId;
        
        private System.EventHandler completed;
        
        private System.Action cancelAction;
        
        /// <summary>
        /// Null means still loading; true or false is the reported outcome.
        /// </summary>
        private System.Nullable<bool> result;
        
        private string message;
        
        internal SpinnerControl Indicator;
        
        private bool contentLoaded;
        
        public BackgroundLoaderView(int id) {
            this.loaderId = id;
            // Runs in the constructor so that Indicator is connected before ReportResult or cancel
            // can use it.
            InitializeComponent();
        }
        
        PageState IPageHost.__n8e7214e86604d3936ab9eb78() {
            return PageState.Loading;
        }
        
        string IPageHost.__n7b8b54c2bc99ac3735ba68da() {
            return LookupStrings.fys(-1053668144);
        }
        
        void IPageHost.__nc28804425741e2f98ca434c3() {
            Invoker invoker = ResourceAccess.fos();
            System.IO.Stream stream = ResourceAccess.fot();
            object[] argArr = new object[1];
            argArr[0] = this;
            invoker.ckv(stream, "\\A1a19heDZ", argArr, null, null);
        }
        
        IPageHost IPageHost.__n2fbf8f446c09d3852cb9d0cf() {
            Invoker invoker = ResourceAccess.fos();
            System.IO.Stream stream = ResourceAccess.fot();
            object[] argArr = new object[1];
            argArr[0] = this;
            return ((IPageHost)(invoker.ckv(stream, "+P]U_9heDZ", argArr, null, null)));
        }
        
        bool IPageHost.__ne1c13f009c0ed944ff008730() {
            return this.result.HasValue;
        }
        
        void IPageHost.__na1aec2f065f897e39acfaa7b(System.EventHandler handler) {
            this.completed += handler;
        }
        
        void IPageHost.__na51e57cc10e1730d79a7613e(System.EventHandler handler) {
            this.completed -= handler;
        }
        
        /// <summary>
        /// Callable from any thread. Dispatcher.Invoke blocks until Apply has run on the UI thread,
        /// so the result is stored and completed is raised before this returns.
        /// </summary>
        private void ReportResult(bool succeeded, string text) {
            LoaderResultUpdater updater = new LoaderResultUpdater();
            updater.Succeeded = succeeded;
            updater.Message = text;
            updater.Owner = this;
            this.Dispatcher.Invoke(new System.Action(updater.Apply));
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(LookupStrings.fys(-1053668181), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 1:
                    this.Indicator = ((SpinnerControl)(target));
                    return;
                // Cancel stops the spinner and runs cancelAction if one is set. It sets no result
                // and raises no completed event itself.
                case 2:
                    ((System.Windows.Controls.Button)(target)).Click += delegate (object s, System.Windows.RoutedEventArgs a) {
                            this.Indicator.Stop();
                            if ((this.cancelAction != null)) {
                                this.cancelAction();
                            }
                        };
                    return;
            }
            this.contentLoaded = true;
        }
        
        /// <summary>
        /// Carries the arguments of ReportResult into the dispatcher call.
        /// </summary>
        private sealed class LoaderResultUpdater {
            
            public BackgroundLoaderView Owner;
            
            public bool Succeeded;
            
            public string Message;
            
            /// <summary>
            /// The result is stored before completed is raised, so handlers already see a value.
            /// </summary>
            public void Apply() {
                this.Owner.Indicator.Stop();
                this.Owner.result = new System.Nullable<bool>(this.Succeeded);
                this.Owner.message = this.Message;
                if ((this.Owner.completed != null)) {
                    this.Owner.completed(this.Owner, System.EventArgs.Empty);
                }
            }
        }
    }
}
