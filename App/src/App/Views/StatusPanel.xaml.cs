/*
 * Host component built with a level number, shown through HostHandle.Modal with a title from
 * StringTable. Its action member hands this instance to the ObjectInvoker from
 * ResourceLocator.oam. Asking it for a following component throws NotSupportedException instead of
 * returning one.
 */
#pragma warning disable 1591

namespace App.Views {
    
    internal sealed partial class StatusPanel : IHostBase, IHostComponent {
        
        private readonly int level;
        
        public StatusPanel(int currentLevel)
        {
            // The level is stored first, so it is already set while InitializeComponent runs.
            level = currentLevel;
            InitializeComponent();
        }
        
        HostHandle IHostComponent.__nc24f0f893134e4f78a4dba2c()
        {
            return HostHandle.Modal;
        }
        
        string IHostComponent.__n9e285092bfe24916dc7cc62f()
        {
            return StringTable.pxg(1111087318);
        }
        
        void IHostComponent.__nbe09f361c25be0913bff77eb()
        {
            ObjectInvoker invoker = ResourceLocator.oam();
            invoker.hsx(ResourceLocator.oan(), "Rnj+g#6tJ=", new object[] { this });
        }
        
        IHostComponent IHostComponent.__ne4d4508e6812d7a2d632d141()
        {
            throw new System.NotSupportedException();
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
