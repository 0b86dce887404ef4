/*
 * A license-key entry window. Its key box shows placeholder text in dark gray and clears it in
 * black when focused. A DispatcherTimer started in the constructor fires every quarter second at
 * SystemIdle priority. Each tick forwards the window and the event args to a call made through
 * ResourceLocator. Pasting from the clipboard fills the box and runs that tick handler at once.
 * Link handlers navigate with the instance count passed to the constructor, or start a process
 * built from a prefix string plus IdText. The explicit IHostComponent members either return fixed
 * values or forward through ResourceLocator.
 */
using System;
using System.Diagnostics;

namespace App.Views {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;
    using zensaNix;

    internal sealed partial class LicenseKeyWindow : IHostBase, IHostComponent {
        readonly DispatcherTimer refreshTimer;
        readonly int bannerInstancesCount;

        string cachedText;

        static int sharedCount;

        public LicenseKeyWindow(int instancesCount) {
            bannerInstancesCount = instancesCount;
            InitializeComponent();

            // The timer is bound to this window's Dispatcher, so ticks run on the UI thread, and
            // it starts immediately.
            refreshTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.25), DispatcherPriority.SystemIdle, OnRefreshTimerTick, Dispatcher);
            refreshTimer.Start();
        }

        void OnRefreshTimerTick(object a, EventArgs b) {
            ResourceLocator.oam().hsx(ResourceLocator.oan(), "_,g^@#6tJ=", new object[] { this, a, b });
        }

        void OnNavigateLinkClick(object a, RoutedEventArgs b) {
            Navigator.paw(StringTable.pxg(1111077925), bannerInstancesCount);
        }

        void OnKeyTextBoxGotFocus(object a, RoutedEventArgs b) {
            // Text equal to the placeholder is treated as the placeholder and cleared, even if it
            // was typed.
            if(KeyTextBox.Text == StringTable.pxg(1111087220)) {
                KeyTextBox.Foreground = Brushes.Black;
                KeyTextBox.Text = string.Empty;
            }
        }

        void OnKeyTextBoxLostFocus(object a, RoutedEventArgs b) {
            // Whitespace-only input counts as empty and is replaced by the placeholder.
            if(KeyTextBox.Text.Trim().Length == 0) {
                KeyTextBox.Foreground = Brushes.DarkGray;
                KeyTextBox.Text = StringTable.pxg(1111087220);
            }
        }

        void OnPasteLinkClick(object a, RoutedEventArgs b) {
            string text;
            if(ClipboardHelper.TryGetText(out text)) {
                // Null clipboard text becomes empty. Empty or whitespace-only text leaves the box
                // unchanged.
                text = (text ?? string.Empty).Trim();
                if(!string.IsNullOrEmpty(text)) {
                    KeyTextBox.Text = text;
                    KeyTextBox.Foreground = Brushes.Black;
                    // Runs the refresh now instead of waiting up to 250 ms for the next tick.
                    OnRefreshTimerTick(this, EventArgs.Empty);
                }
            }
        }

        void OnIdLinkClick(object a, RoutedEventArgs b) {
            string id = IdText.Text;
            // A blank or whitespace-only id starts nothing.
            if(!string.IsNullOrWhiteSpace(id))
                Process.Start(StringTable.pxg(1111088114) + id);
        }

        HostHandle IHostComponent.__nc24f0f893134e4f78a4dba2c() {
            // Always returns the default HostHandle.
            return default(HostHandle);
        }

        string IHostComponent.__n9e285092bfe24916dc7cc62f() {
            return (string) ResourceLocator.oam().hor(ResourceLocator.oan(), "NDou^#6tJ=", new object[] { this });
        }

        void IHostComponent.__nbe09f361c25be0913bff77eb() {
            ResourceLocator.oam().hsx(ResourceLocator.oan(), "GZY%M#6tJ=", new object[] { this });
        }

        IHostComponent IHostComponent.__ne4d4508e6812d7a2d632d141() {
            return (IHostComponent) ResourceLocator.oam().hor(ResourceLocator.oan(), "<+Z47#6tJ=", new object[] { this });
        }

        bool IHostComponent.__n2b81e47eba8416533a741b20() {
            // Always returns true.
            return true;
        }

        /// <summary>
        /// This member and the next ignore the handler passed in.
        /// </summary>
        void IHostComponent.__n3c12ee12bd11846a5b658019(EventHandler a) {
        }

        void IHostComponent.__n4bdb2824e88b2317527df9c3(EventHandler a) {
        }
    }
}
