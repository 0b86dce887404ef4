/*
 * A wizard-style WPF dialog that steps through EditorPage instances and keeps the pages it has
 * left on a stack so Back can return to them. Next asks the current page for its successor and
 * shows it, or closes the dialog with a true result on the last step. Back pops the stack, or
 * closes with a false result when the stack is empty. ShowPage moves the can-proceed and last-step
 * subscriptions from the old page to the new one, then UpdatePage refreshes the host, buttons and
 * header.
 */
namespace Shell {
    using cytaRia;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    
    public sealed partial class CharacterEditorDialog : Window {
        
        private EditorPage currentPage;
        
        private EditorContext context;
        
        /// <summary>
        /// Pages the user has moved forward from, most recent on top. Its count decides whether
        /// Back closes the dialog and which Back label is shown.
        /// </summary>
        private readonly System.Collections.Generic.Stack<EditorPage> pageHistory = 
                new System.Collections.Generic.Stack<EditorPage>();
        
        public CharacterEditorDialog() {
            this.InitializeComponent();
            PreviewKeyDown += OnPreviewKeyDown;
        }
        internal  CharacterEditorDialog(
                                string projectFile, evveTix.Video.VideoLayout layout, 
                                VideoSource videoSource, int seqframe, 
                                evveTix.CharacterAnimation.ActorAppearance act, ProjectOptions rendererType, 
                                MruCollection<dorvoVio.MruList.MruListEntry> transformHistory) : 
                                this() {
            SetContext(new EditorContext(projectFile, layout, videoSource, seqframe, act, 
                        rendererType, transformHistory));
            
            this.Title += string.Format(ResourceStrings4.GetString(-317582670), 
                                        System.IO.Path.GetFileName(projectFile));
            WriteReport(layout);
        }
        
        private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                // Escape takes the same path as the Back button, so on a page with no history it
                // closes the dialog with a false result.
                OnBackClick(this, e);
            }
        }
        private void WriteReport(evveTix.Video.VideoLayout layout) {
            ReflectionHelper.GetWriter().Write(ReflectionHelper.GetStream(), "/g41q='&I)", new object[] { this, layout });
        }
        internal EditorContext GetContext() {
            return this.context;
        }
        private void SetContext(EditorContext value) {
            this.context = value;
        }
        private void OnNextClick(object sender, System.Windows.RoutedEventArgs e) {
            // On the last step, Next acts as a finish button: the dialog closes with a true result
            // and no next page is requested.
            if (this.GetCurrentPage().IsLastStep()) {
                this.DialogResult = true;
                this.Close();
                return;
            }
            try {
                // The wait cursor covers building the next page and is cleared on both the success
                // and the error path. On error, the dialog stays on the current page.
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                this.ShowPage(this.GetCurrentPage().GetNextPage(), false);
                System.Windows.Input.Mouse.OverrideCursor = null;
            }catch (System.Exception ex)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                MessageDialog.ShowError(this, ResourceStrings4.GetString(-317459742),
                ExceptionExtensions.UnwrapOne(ex).Message);
            }
            
        }
        private void OnBackClick(object sender, System.Windows.RoutedEventArgs e) {
            if (this.pageHistory.Count == 0) {
                this.DialogResult = false;
                this.Close();
                return;
            }
            EditorPage previousPage = this.pageHistory.Pop();
            // This can happen when GetNextPage returned the page already shown. ShowPage then
            // pushed that page onto the stack and kept it as current. Back restores the page's
            // state instead of showing it again.
            if ((previousPage == this.GetCurrentPage())) {
                this.GetCurrentPage().Restore();
                this.UpdatePage();
                return;
            }
            // Passing true keeps the page being left off the stack, so going back does not add a
            // forward entry that the next Back would return to.
            this.ShowPage(previousPage, true);
        }
        private EditorPage GetCurrentPage() {
            return this.currentPage;
        }
        private void ShowPage(EditorPage value, bool dontPushBackme) {
            // A null next page only beeps, and the current page and history stay unchanged.
            if ((value == null)) {
                System.Console.Beep();
                return;
            }
            if ((this.currentPage != null)) {
                // The handlers are detached from the outgoing page so it can no longer change the
                // Next button after it is replaced.
                this.currentPage.RemoveCanProceedChanged(new System.EventHandler(this.OnCanProceedChanged));
                this.currentPage.RemoveLastStepChanged(new System.EventHandler(this.OnLastStepChanged));
                if (!dontPushBackme) {
                    this.pageHistory.Push(this.currentPage);
                }
            }
            this.currentPage = value;
            this.currentPage.AddCanProceedChanged(new System.EventHandler(this.OnCanProceedChanged));
            this.currentPage.AddLastStepChanged(new System.EventHandler(this.OnLastStepChanged));
            this.UpdatePage();
        }
        private void UpdatePage() {
            // Chooses between two Back labels, depending on whether pressing Back will close the
            // dialog (empty history) or go to an earlier page.
            this.backButton.Content = ((this.pageHistory.Count == 0) ? ResourceStrings4.GetString(-317467658) : ResourceStrings4.GetString(-317582705));
            this.pageHost.Content = this.currentPage;
            this.nextButton.IsEnabled = this.currentPage.CanProceed();
            // Reuses the last-step handler to set the Next label for the newly shown page. The
            // null sender is fine because the handler reads currentPage directly.
            this.OnLastStepChanged(null, EventArgs.Empty);
            this.currentPage.Activate();
            this.headerText.Text = this.currentPage.GetHeader();
        }
        private void OnCanProceedChanged(object sender, System.EventArgs e) {
            this.nextButton.IsEnabled = this.GetCurrentPage().CanProceed();
        }
        private void OnLastStepChanged(object sender, System.EventArgs e) {
            this.nextButton.Content = this.currentPage.IsLastStep() ? 
                                        (ResourceStrings4.GetString(-317582692)) :
                                        ResourceStrings4.GetString(-317476575);
        }
    }
}
