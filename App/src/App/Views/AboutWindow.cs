/*
 * Code-behind for a window whose button clicks and static permission check are each passed, with a
 * fixed key string and an argument array, to a call on ResourceLocator.oam(), so their behaviour
 * is not in this class. Hyperlinks are opened through the shell, and private helpers expose the
 * grid's images and a view-state field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace App.Views
{
    internal sealed partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Lazily yields only the ImageGrid children that are Image controls and skips every other
        /// element type.
        /// </summary>
        private IEnumerable<Image> GetChildImages()
        {
            foreach (var child in this.ImageGrid.Children)
            {
                if (child is Image)
                {
                    yield return (Image)child;
                }
            }
        }

        private ViewState GetViewState()
        {
            return this.viewState;
        }

        private void SetViewState(ViewState state)
        {
            this.viewState = state;
        }

        /// <summary>
        /// The located call's result is unboxed to bool, so a null result or one that is not a bool
        /// throws here.
        /// </summary>
        internal static bool IsPermitted(Window owner, FeatureSet features, int level)
        {
            return (bool)ResourceLocator.oam().hor(ResourceLocator.oan(), "duFM4#6tJ=", new object[] { owner, features, level });
        }

        /// <summary>
        /// Visible when features.nip() shares at least one bit with flags: for example, flags
        /// 0b0100 against 0b0110 gives Visible, and against 0b0011 gives Collapsed.
        /// </summary>
        private static Visibility GetVisibility(FeatureSet features, FeatureFlags flags)
        {
            return (features.nip() & flags) == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string url = e.Uri.ToString();
            // UseShellExecute lets the operating system choose the handler for the URL, and any
            // launch exception is swallowed.
            try
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (System.Exception)
            {
            }

            // Set even when the launch failed, so the event stops routing either way.
            e.Handled = true;
        }

        /// <summary>
        /// The three click handlers differ only in their key string, and each passes the window,
        /// sender and arguments.
        /// </summary>
        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            ResourceLocator.oam().hsx(ResourceLocator.oan(), "6^IlW#6tJ=", new object[] { this, sender, e });
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            ResourceLocator.oam().hsx(ResourceLocator.oan(), "\\s<F##6tJ=", new object[] { this, sender, e });
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            ResourceLocator.oam().hsx(ResourceLocator.oan(), "`g$W.#6tJ=", new object[] { this, sender, e });
        }

        private int stateCode;
        private ViewState viewState;
    }
}
