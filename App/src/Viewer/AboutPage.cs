/*
 * Backs an about page that loads its layout from a relative XAML resource and answers the IJob
 * members with mostly fixed values. InitializeComponent loads the markup once. During that load,
 * Connect is called for each connection id: it fills the named image, text and radio-button fields
 * and hooks the hyperlink's navigation to hpn. Two IJob members forward to ScriptLoader.ktv().dwa
 * with this page as the only argument, while the rest return constants or ignore their input.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using Image = System.Windows.Controls.Image;
namespace Viewer
{
    internal sealed partial class AboutPage : IPage, IJob, System.Windows.Markup.IComponentConnector
    {
        internal Image LogoImage;
        internal TextBlock DescriptionBlock;
        internal RadioButton FirstOption;
        internal RadioButton SecondOption;
        internal RadioButton ThirdOption;
        internal TextBlock FooterBlock;
        internal TextBlock CreditsBlock;
        private bool contentLoaded;
        /// <summary>
        /// Returns ResultKind.Information whatever state the page is in.
        /// </summary>
        ResultKind IJob.__n33d2c1040d3228c4f6bcb448()
        {
            return ResultKind.Information;
        }
        string IJob.__n4abeb8d18672bcbe22a54caa()
        {
            return ResourceStrings4.GetString(1188193597);
        }
        void IJob.__n5456fd8d5c5f92edaef560f4()
        {
            // Any value returned by dwa is discarded here.
            ScriptLoader.ktv().dwa(ScriptLoader.ktw(), "0%'\"Nn*f`6", new object[] { this }, null, null);
        }
        IJob IJob.__n58d6feb9cfe20d6332c6be10()
        {
            // The result is cast to IJob, so a returned object of another type throws
            // InvalidCastException.
            return (IJob)ScriptLoader.ktv().dwa(ScriptLoader.ktw(), "CSU4]n*f`6", new object[] { this }, null, null);
        }
        bool IJob.__n01ef73602b609a1b08053fd3()
        {
            return true;
        }
        /// <summary>
        /// Neither this member nor the next keeps the handler, so subscribing or unsubscribing
        /// through them has no effect.
        /// </summary>
        void IJob.__n9a5c22b30acfde7f51c5017b(System.EventHandler handler)
        {
        }
        void IJob.__n0139f6a3df3ea5af01aa9ddc(System.EventHandler handler)
        {
        }
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(1188207216), UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Ids 1 to 7 each store one named element and id 8 wires the hyperlink. Each case
            // returns, so only an id outside 1 to 8 reaches the flag set after the switch.
            switch (connectionId)
            {
                case 1:
                    this.LogoImage = (Image)target;
                    return;
                case 2:
                    this.DescriptionBlock = (TextBlock)target;
                    return;
                case 3:
                    this.FirstOption = (RadioButton)target;
                    return;
                case 4:
                    this.SecondOption = (RadioButton)target;
                    return;
                case 5:
                    this.ThirdOption = (RadioButton)target;
                    return;
                case 6:
                    this.FooterBlock = (TextBlock)target;
                    return;
                case 7:
                    this.CreditsBlock = (TextBlock)target;
                    return;
                case 8:
                    ((Hyperlink)target).RequestNavigate += new RequestNavigateEventHandler(this.hpn);
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
