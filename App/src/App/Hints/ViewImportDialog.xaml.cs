/*
 * A wizard dialog for importing a recording, which steps through DocumentItem pages that share one
 * CameraSession. Next accepts the dialog when the current page can import; otherwise it asks the
 * page for its successor. Back pops a history stack, or cancels the dialog when the stack is
 * empty. NavigateTo moves the StateChanged subscription to the new page and pushes the old page on
 * forward moves. UpdateUI then refreshes the buttons, the content and the instructions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace App.Hints
{
    /// <summary>
    /// Interaction logic for ViewImportDialog.xaml
    /// </summary>
    public sealed partial class ViewImportDialog : Window
    {
        readonly Stack<DocumentItem> _stack = new Stack<DocumentItem>();
        DocumentItem _current;
        CameraSession _viewModel;

        public ViewImportDialog()
        {
            InitializeComponent();
            PreviewKeyDown += OnKeyDown;
        }

        internal ViewImportDialog(string filePath, evveTix.Video.VideoLayout videoLayout, int videoLength, evveTix.CharacterAnimation.ActorAppearance actorAppearance)
            : this()
        {
            SetViewModel(new CameraSession(filePath, videoLayout, videoLength, actorAppearance));

            Title += string.Format(" - {0}", Path.GetFileName(filePath));

            // A layout with any camera count other than one starts at the sync page; a single
            // camera goes straight to confirmation.
            DocumentItem firstPage = videoLayout.CamerasCount != 1 ? (DocumentItem)new SyncImportViewModel(ViewModel) : new ConfirmImportViewModel(ViewModel);
            NavigateTo(firstPage, false);
        }

        private void OnKeyDown(object s, KeyEventArgs e)
        {
            // Escape behaves like Back, so on the first page it cancels the dialog.
            if (e.Key == Key.Escape)
                BackButton_Click(this, e);
        }

        internal CameraSession ViewModel
        {
            get { return _viewModel; }
        }

        private void SetViewModel(CameraSession viewModel)
        {
            _viewModel = viewModel;
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // CanImport is checked before any navigation, so Next on a final page closes the
            // dialog with DialogResult true.
            if (CurrentPage.CanImport())
            {
                DialogResult = true;
                Close();
                return;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                NavigateTo(CurrentPage.Next(), false);
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                // The exception is unwrapped to its innermost cause so that cause's message is the
                // one shown.
                while (ex.InnerException != null)
                    ex = ex.InnerException;

                // The cursor is reset here as well, because the throw skipped the reset inside the
                // try block.
                Mouse.OverrideCursor = null;
                MessageService.Show(this, "Error: ", ex.Message);
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_stack.Count == 0)
            {
                DialogResult = false;
                Close();
                return;
            }

            DocumentItem next = _stack.Pop();
            // A page that returns itself from Next is pushed once per step. For example, two such
            // steps leave it on the stack twice, and two Backs then call its own Back twice while
            // only the UI is refreshed.
            if ((object)next == (object)CurrentPage)
            {
                CurrentPage.Back();
                UpdateUI();
                return;
            }

            NavigateTo(next, true);
        }

        DocumentItem CurrentPage
        {
            get { return _current; }
        }

        void NavigateTo(DocumentItem next, bool isBack)
        {
            // A null next page only beeps; the current page and the stack stay unchanged.
            if (next == null)
            {
                System.Console.Beep();
                return;
            }

            if (_current != null)
            {
                // The old page is unsubscribed so it can no longer toggle the Next button after it
                // is replaced.
                _current.StateChanged -= OnViewModelPropertyChanged;
                // Backward moves skip the push because the target page was just popped.
                if (!isBack)
                    _stack.Push(_current);
            }

            _current = next;
            _current.StateChanged += OnViewModelPropertyChanged;

            UpdateUI();
        }

        void UpdateUI()
        {
            // When the stack is empty, Back cancels the dialog, so its label reads Cancel.
            _backButton.Content = _stack.Count == 0 ? "Cancel" : "< &Back";
            _uc.Content = _current;
            _nextButton.IsEnabled = _current.CanGoNext();
            _nextButton.Content = _current.CanImport() ? "&Open" : "&Next >";
            // Load runs after the page is set as content and before its instructions are read.
            _current.Load();
            _instructions.Text = _current.UserInstructions();
        }

        void OnViewModelPropertyChanged(object sender, System.EventArgs e)
        {
            // Only the Next button's enabled state follows page changes; labels change only
            // through UpdateUI.
            _nextButton.IsEnabled = CurrentPage.CanGoNext();
        }
    }
}
