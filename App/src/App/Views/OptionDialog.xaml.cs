/*
 * Host component that shows a message and remembers the query number it was built with. Its host
 * handle is HostHandle.Default and its title comes from StringTable. Its two action members hand
 * this instance to the ObjectInvoker from ResourceLocator.oam: one discards the result, and the
 * other casts the result to the next IHostComponent.
 */
#pragma warning disable 1591

namespace App.Views {
    
    internal sealed partial class OptionDialog : IHostBase, IHostComponent {
        
        private readonly int queryNumber;
        
        public OptionDialog()
        {
            InitializeComponent();
        }
        
        internal OptionDialog(string message, int queryNumber) : 
                this()
        {
            this.queryNumber = queryNumber;
            // MessageText is a XAML element, so it can only be set after the chained constructor
            // has run InitializeComponent.
            MessageText.Text = message;
        }
        
        HostHandle IHostComponent.__nc24f0f893134e4f78a4dba2c()
        {
            return HostHandle.Default;
        }
        
        string IHostComponent.__n9e285092bfe24916dc7cc62f()
        {
            return StringTable.pxg(1111070016);
        }
        
        void IHostComponent.__nbe09f361c25be0913bff77eb()
        {
            ObjectInvoker invoker = ResourceLocator.oam();
            invoker.hsx(ResourceLocator.oan(), "rbhl@#6tJ=", new object[] { this });
        }
        
        IHostComponent IHostComponent.__ne4d4508e6812d7a2d632d141()
        {
            return (IHostComponent)ResourceLocator.oam().hor(ResourceLocator.oan(), "/oq*s#6tJ=", new object[] { this });
        }
        
        bool IHostComponent.__n2b81e47eba8416533a741b20()
        {
            return true;
        }
        
        void IHostComponent.__n3c12ee12bd11846a5b658019(System.EventHandler value)
        {
        }
        
        void IHostComponent.__n4bdb2824e88b2317527df9c3(System.EventHandler value)
        {
        }
    }
}

#pragma warning restore 1591
