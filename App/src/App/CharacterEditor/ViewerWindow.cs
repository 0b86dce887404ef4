/*
 * Window that implements avd explicitly around a bui view model. Most avd members are empty or
 * return constants. One returns a nested view built lazily from the same model. The model is also
 * set as DataContext so bindings see it.
 */
using App.CharacterEditor;
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace App.CharacterEditor
{
    /// <summary>
    /// DialogContext.xaml 的互動邏輯
    /// </summary>
    public sealed partial class ViewerWindow
        : bsd, avd
    {
        private bui viewModel;

        private avd nestedView;

        public ViewerWindow()
        {
            InitializeComponent();
        }

        internal ViewerWindow(bui model) : this()
        {
            // The model is stored for GetViewModel and the nested view, and separately bound as
            // DataContext.
            SetViewModel(model);
            DataContext = model;
        }

        private void SetViewModel(bui model)
        {
            viewModel = model;
        }

        bool avd.__na5189a9a6027689a1b71bc55()
        {
            return false;
        }

        void avd.__n4e7c62143c9e22ee96c07b16(System.EventHandler handler)
        {
        }

        void avd.__nad8a2c41734647d87595a1b6(System.EventHandler handler)
        {
        }

        void avd.__ndafc0fac4d34ff53293e85c5()
        {
        }

        bool avd.__n1c2915a66182dccc74a5708d()
        {
            return true;
        }

        avd avd.__n6655e29d30bf3e288a782357()
        {
            // Built on the first call and cached in nestedView, so every later call returns the
            // same instance wrapping the model held at that time.
            return nestedView ?? (nestedView = new dje_z2Z3RNBQNB558NCF6NB6S89ALW9376DLEKN36QRFU_ejd(GetViewModel()));
        }

        internal bui GetViewModel()
        {
            return viewModel;
        }

        void avd.__n580fd71bdc9133d1bf97a777(System.EventHandler handler)
        {
        }

        void avd.__n9b9444dd5b6e6c85ad3e0874(System.EventHandler handler)
        {
        }

        string avd.__nb9a454b699b524fe9c2b161d()
        {
            // Returns the string StringLookup.dmm yields for this fixed key.
            return StringLookup.dmm(-271336460);
        }

        void avd.__n48c07ddb19ee90c14a1d69e8()
        {
        }
    }
}
