/*
 * Code-behind for a WPF window whose three button handlers and one static helper pass either the
 * window, sender and event args or a window, view state and index to a script runner from
 * EmbeddedResources. Each call runs the same embedded script stream under a different entry
 * string. The window also opens clicked hyperlinks in an external process, maps view-state flags
 * to element visibility, and lists the Image children of imageGrid. pageState is read and written
 * only through its getter and setter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using evveTix;

using System.Diagnostics;
using cytaRia;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;

namespace App.CameraControls
{
    internal sealed partial class AboutWindow : Window
    {
        private int currentIndex;
        private PageState pageState;

        public AboutWindow()
        {
            InitializeComponent();
        }

        private IEnumerable<Image> GetImages()
        {
            // Lazily yields each child of imageGrid that is an Image and skips every other element
            // type. Nothing is enumerated until the caller iterates.
            foreach (object child in this.imageGrid.Children)
            {
                var image = child as Image;
                if (image != null)
                    yield return image;
            }
        }

        private PageState GetPageState()
        {
            return this.pageState;
        }

        private void SetPageState(PageState state)
        {
            this.pageState = state;
        }

        internal static bool RunScriptFor(Window window, ViewState state, int index)
        {
            object[] arguments = new object[] { window, state, index };
            // The runner's result is unboxed straight to bool, so a null result throws
            // NullReferenceException and a non-bool result throws InvalidCastException at this
            // cast.
            return (bool)EmbeddedResources.GetScriptRunner().RunFunction(EmbeddedResources.GetScriptStream(), "", arguments);
        }

        private static Visibility GetVisibility(ViewState state, ViewFlags flag)
        {
            // Returns Visible when any bit of flag is set in the state's flags. For example, flags
            // 0b0110 with flag 0b0010 give Visible, and with flag 0b1000 give Collapsed.
            if ((state.GetFlags() & flag) != 0)
                return Visibility.Visible;
            return Visibility.Collapsed;
        }

        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string url = e.Uri.ToString();
            try
            {
                Process.Start(new ProcessStartInfo(url));
            }
            catch (Exception)
            {
            }
            // Any exception from starting the process is caught and dropped. Handled is set in
            // both cases, which stops the event from routing further.
            e.Handled = true;
        }

        private void OnFirstButtonClick(object sender, RoutedEventArgs e)
        {
            ScriptRunner runner = EmbeddedResources.GetScriptRunner();
            runner.Run(EmbeddedResources.GetScriptStream(), "p'3oL7n,p8", new object[] { this, sender, e });
        }

        private void OnSecondButtonClick(object sender, RoutedEventArgs e)
        {
            ScriptRunner runner = EmbeddedResources.GetScriptRunner();
            runner.Run(EmbeddedResources.GetScriptStream(), "L'U+27n,p8", new object[] { this, sender, e });
        }

        private void OnThirdButtonClick(object sender, RoutedEventArgs e)
        {
            ScriptRunner runner = EmbeddedResources.GetScriptRunner();
            runner.Run(EmbeddedResources.GetScriptStream(), "l0pr'7n,p8", new object[] { this, sender, e });
        }

        private sealed class ImageNameMatcher
        {
            public Dictionary<ImageKey, string> imageNames;
            public ViewState state;
            internal bool IsNamedImage(Image image)
            {
                // Compares against the name stored for the state's current image key. The
                // dictionary indexer throws KeyNotFoundException when that key is absent.
                return image.Name == this.imageNames[this.state.GetImageKey()];
            }
        }
    }
}
