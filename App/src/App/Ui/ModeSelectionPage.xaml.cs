/*
 * Wizard page whose next page depends on a radio button. It passes maxOtherIx on unchanged and
 * delegates its title and activation to an invoker call. It reports no state, always allows going
 * next and ignores state-changed handlers.
 */
namespace App.Ui {
    using System;
    
    
    internal sealed partial class ModeSelectionPage : PageBase, IPageHost {
        
        private readonly int maxOtherIx;
        
        public ModeSelectionPage(int maxOtherIx) {
            this.maxOtherIx = maxOtherIx;
            InitializeComponent();
        }
        
        PageState IPageHost.GetState() {
            return PageState.None;
        }
        
        string IPageHost.GetTitle() {
            // The title is produced by calling the invoker with the resource stream, a fixed key
            // and this page as the only argument, then casting the result to string.
            Invoker invoker = ResourceAccess.GetInvoker();
            System.IO.Stream stream = ResourceAccess.GetStream();
            string key = "aVmfF9heDZ";
            object[] args = new object[1];
            args[0] = this;
            return ((string)(invoker.Invoke(stream, key, args, null, null)));
        }
        
        void IPageHost.Activate() {
            Invoker invoker = ResourceAccess.GetInvoker();
            System.IO.Stream stream = ResourceAccess.GetStream();
            string key = "dhbYM9heDZ";
            object[] args = new object[1];
            args[0] = this;
            invoker.Invoke(stream, key, args, null, null);
        }
        
        IPageHost IPageHost.GetNextPage() {
            // IsChecked is a nullable bool, so comparing with true treats null as unchecked, which
            // leads to BackgroundLoaderView.
            if ((otherRb.IsChecked == true)) {
                return new PasteFilterPage(this.maxOtherIx);
            }
            return new BackgroundLoaderView(this.maxOtherIx);
        }

        bool IPageHost.CanGoNext() {
            return true;
        }
        
        void IPageHost.AddStateChangedHandler(System.EventHandler eventHandler) {
        }
        
        void IPageHost.RemoveStateChangedHandler(System.EventHandler eventHandler) {
        }
    }
}
