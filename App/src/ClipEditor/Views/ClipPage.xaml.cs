/*
 * Shows a clip model as a page. The constructor stores the model and makes it the binding source,
 * and the view interface always reports the page as ready and closable, with no child view.
 */
namespace ClipEditor.Views
{
    
    
    /// <summary>
    /// Interaction logic for ClipPage.xaml
    /// </summary>
    public sealed partial class ClipPage : ClipHostPage, IClipView
    {
        
        /// <summary>
        /// Stores the model for GetClipData and also sets it as DataContext, so XAML bindings on
        /// the page resolve against the same object.
        /// </summary>
        internal ClipPage(ClipModel model) : this()
        {
            this.SetClipData(model);
            this.DataContext = model;
        }
        
        
        private ClipModel clipData;
        
        internal ClipModel GetClipData()
        {
            return this.clipData;
        }
        
        private void SetClipData(ClipModel value)
        {
            this.clipData = value;
        }
        
        bool IClipView.IsReady()
        {
            return true;
        }
        
        void IClipView.Activate()
        {
        }
        
        IClipView IClipView.GetChildView()
        {
            return null;
        }
        
        bool IClipView.CanClose()
        {
            return true;
        }
        
        /// <summary>
        /// Close notifications are not tracked, so handlers added or removed here are never
        /// invoked.
        /// </summary>
        void IClipView.AddClosedHandler(System.EventHandler ev)
        {
        }
        
        void IClipView.RemoveClosedHandler(System.EventHandler ev)
        {
        }
    }
}
