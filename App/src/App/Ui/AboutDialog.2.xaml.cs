/*
 * Backs an about dialog window. Hyperlinks open through the system shell. Images in ContentGrid
 * are exposed as plugin logos. The guarded action and the three button handlers each pass their
 * arguments, the stream from ResourceAccess.fot and a fixed key to invoker.ckv.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Diagnostics;

namespace App.Ui
{
    internal sealed partial class AboutDialog : Window
    {
        private void hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            string url = e.Uri.ToString();
            try
            {
                // Any launch failure is swallowed, so a bad link leaves the dialog running.
                Process.Start(new ProcessStartInfo(url));
            }
            catch (Exception) { }
            // Marked handled whether or not the launch succeeded.
            e.Handled = true;
        }

        private IEnumerable<Image> PluginLogoImages
        {
            // Only direct Image children of ContentGrid are returned, and the query is re-run on
            // each enumeration.
            get { return ContentGrid.Children.OfType<Image>(); }            
        }

        private ItemInfo _build;

        private ItemInfo Build
        {
            get { return _build; }
            set { _build = value; }
        }

        internal static bool ExecuteGuardedAction(Window owner, ajw build, int validPluginCount)
        {
            Invoker invoker = ResourceAccess.fos();
            Stream stream = ResourceAccess.fot();
            // The cast requires ckv to return a boxed bool; any other result makes it throw.
            return (bool)invoker.ckv(stream, "HW*O09heDZ", new object[] { owner, build, validPluginCount }, null, null);
        }

        private static Visibility GetFeatureVisibility(ajw build, mj feature)
        {
            // Visible when build.mfe() and feature share at least one bit; for example 0b0110 with
            // 0b0010 gives Visible, while 0b0110 with 0b1000 gives Collapsed.
            return (build.mfe() & feature) != 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Invoker invoker = ResourceAccess.fos();
            Stream stream = ResourceAccess.fot();
            invoker.ckv(stream, "=_12u9heDZ", new object[] { this, sender, e }, null, null);
        }

        private void UpgradeButton_Click(object sender, RoutedEventArgs e)
        {
            Invoker invoker = ResourceAccess.fos();
            Stream stream = ResourceAccess.fot();
            invoker.ckv(stream, ".gnsB9heDZ", new object[] { this, sender, e }, null, null);
        }

        private void AddLicenseTokenButton_Click(object sender, RoutedEventArgs e)
        {
            Invoker invoker = ResourceAccess.fos();
            Stream stream = ResourceAccess.fot();
            invoker.ckv(stream, "nGu6T9heDZ", new object[] { this, sender, e }, null, null);
        }
    }
}
