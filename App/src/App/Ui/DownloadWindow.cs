/*
 * Drives a multi-page download dialog made of IPageHost pages. ShowPage installs a page, wires
 * OnPageChanged to it and sets the status text and the two buttons from the page's PageState. The
 * primary button closes the dialog once a page has Succeeded or Failed; otherwise it asks the
 * current page for its successor and shows that. The last terminal state reached is kept in state
 * and exposed through GetState, while the static helpers forward their arguments to ResourceAccess
 * and cast its result.
 */
namespace App.Ui {
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Markup;


    internal sealed partial class DownloadWindow : Window, IComponentConnector {
        /// <summary>
        /// Null until ShowPage first runs; OnPrimaryButtonClick and OnPageChanged read it without a
        /// null check, so a page must be shown first.
        /// </summary>
        IPageHost page;
        /// <summary>
        /// Set only by ShowPage when a page reports Succeeded or Failed; until then it keeps its
        /// default.
        /// </summary>
        DownloadState state;

        internal static bool CheckPrimaryAccess(Window owner, int value) {
            // The result of ckv is unboxed with a direct cast, so it must be a boxed bool or this
            // throws.
            return (bool)ResourceAccess.fos().ckv(ResourceAccess.fot(), "$8+tE9heDZ", new object[] { owner, value }, null, null);
        }

        internal static bool CheckItemAccess(Window owner, ItemInfo item, int value) {
            return (bool)ResourceAccess.fos().ckv(ResourceAccess.fot(), "Jh]nk9heDZ", new object[] { owner, item, value }, null, null);
        }

        internal static bool CheckSecondaryAccess(Window owner, int value) {
            return (bool)ResourceAccess.fos().ckv(ResourceAccess.fot(), "<[UO59heDZ", new object[] { owner, value }, null, null);
        }

        internal static DownloadState ResolveState(Window owner, int value) {
            return (DownloadState)ResourceAccess.fos().ckv(ResourceAccess.fot(), "bVi*e9heDZ", new object[] { owner, value }, null, null);
        }

        public DownloadState GetState() {
            return this.state;
        }

        void SetState(DownloadState state) {
            this.state = state;
        }

        void OnPrimaryButtonClick(object sender, RoutedEventArgs e) {
            // A page in a terminal state turns the primary button into a close button.
            if (this.GetPage().__n8e7214e86604d3936ab9eb78() == PageState.Succeeded || this.GetPage().__n8e7214e86604d3936ab9eb78() == PageState.Failed) {
                this.Close();
                return;
            }

            try {
                // The wait cursor covers building the next page; it is cleared on both the success
                // and the exception path so it is not left showing.
                Mouse.OverrideCursor = Cursors.Wait;
                this.ShowPage(this.GetPage().__n2fbf8f446c09d3852cb9d0cf());
                Mouse.OverrideCursor = null;
            } catch (Exception ex) {
                // Unwraps to the innermost exception so the dialog shows the root message rather
                // than a wrapper's.
                while (ex.InnerException != null)
                    ex = ex.InnerException;

                Mouse.OverrideCursor = null;
                Dialogs.dmx(LookupStrings.fys(-1053668264), ex.Message);
            }
        }

        IPageHost GetPage() {
            return this.page;
        }

        void ShowPage(IPageHost nextPage) {
            // A page with no successor keeps the current page in place and just beeps.
            if (nextPage == null) {
                Console.Beep();
                return;
            }

            // Before the swap the outgoing page is passed OnPageChanged through
            // __na51e57cc10e1730d79a7613e, mirroring the __na1aec2f065f897e39acfaa7b call made on
            // each incoming page.
            if (this.page != null)
                this.page.__na51e57cc10e1730d79a7613e(this.OnPageChanged);

            this.page = nextPage;
            this.page.__na1aec2f065f897e39acfaa7b(this.OnPageChanged);
            this.ContentHost.Content = this.page;
            this.StatusText.Text = this.page.__n7b8b54c2bc99ac3735ba68da();
            this.PrimaryButton.IsEnabled = this.page.__ne1c13f009c0ed944ff008730();

            // Only the four known states are handled; any other value throws after the new page
            // has already been swapped in and wired up.
            switch (this.page.__n8e7214e86604d3936ab9eb78()) {
                case PageState.Ready:
                    this.PrimaryButton.Visibility = Visibility.Visible;
                    this.PrimaryButton.Content = LookupStrings.fys(-1053668276);
                    this.SecondaryButton.Visibility = Visibility.Visible;
                    break;
                case PageState.Succeeded:
                    this.SetState(DownloadState.Succeeded);
                    this.PrimaryButton.Visibility = Visibility.Visible;
                    this.PrimaryButton.Content = LookupStrings.fys(-1053668287);
                    this.SecondaryButton.Visibility = Visibility.Collapsed;
                    break;
                case PageState.Failed:
                    this.SetState(DownloadState.Failed);
                    this.PrimaryButton.Visibility = Visibility.Visible;
                    this.PrimaryButton.Content = LookupStrings.fys(-1053668300);
                    this.SecondaryButton.Visibility = Visibility.Collapsed;
                    break;
                // A working page has no primary button; progress is then driven by OnPageChanged.
                case PageState.Working:
                    this.PrimaryButton.Visibility = Visibility.Collapsed;
                    this.SecondaryButton.Visibility = Visibility.Visible;
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Called last, once content, text and buttons reflect the new page.
            this.page.__nc28804425741e2f98ca434c3();
        }

        void OnPageChanged(object sender, EventArgs e) {
            // A working page that reports __ne1c13f009c0ed944ff008730 as true is advanced
            // automatically, as if the primary button were clicked; in other states the flag only
            // enables or disables that button.
            if (this.GetPage().__n8e7214e86604d3936ab9eb78() == PageState.Working) {
                if (this.GetPage().__ne1c13f009c0ed944ff008730()) {
                    this.OnPrimaryButtonClick(this.PrimaryButton, new RoutedEventArgs());
                    return;
                }
            } else
                this.PrimaryButton.IsEnabled = this.GetPage().__ne1c13f009c0ed944ff008730();
        }

        void SetTitlePrefix(string prefix) {
            // Produces the prefix, a separator string, then the old title; a null or empty prefix
            // leaves the title unchanged.
            if (!string.IsNullOrEmpty(prefix))
                this.Title = prefix + LookupStrings.fys(-1053634557) + this.Title;
        }
    }
}
