/*
 * Modal progress overlays that cover the main window while a background job or an async task runs.
 * Each helper subscribes a handler that records that the work has finished and closes the dialog.
 * It then starts the work and shows the dialog only if the work did not finish during that start
 * call. When the dialog closes before the work is done, the helper cancels the work.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Hints
{
    public sealed partial class TaskDialog : Window
    {
        private TaskDialog()
        {
            InitializeComponent();
        }

        internal static void ShowCallbackProgressDialog(IBackgroundJob iaCallback, string msg)
        {
            Window win = Application.Current.MainWindow;
            TaskDialog pdlg = new TaskDialog { 
                Owner = win,
                Left = win.Left,
                Width = win.ActualWidth,
                Top = win.Top,
                Height = win.ActualHeight
            };

            if (!string.IsNullOrEmpty(msg))
            {
                pdlg.title.Text = msg;
            }

            // If StateChanged fires synchronously inside StartWork, this flag skips ShowDialog,
            // because ShowDialog on a window that is already closed throws.
            bool stateChanged = false;
            iaCallback.StateChanged += (o, e) =>
            {
                stateChanged = true;
                pdlg.Close();
            };

            iaCallback.StartWork();

            if (!stateChanged)
            {
                pdlg.ShowDialog();
            }

            // This line is reached once the dialog returns. The job is cancelled unless it reports
            // that it has completed.
            if (!iaCallback.IsCompleted)
            {
                iaCallback.Cancel();
            }
        }

        internal static void ShowTaskProgressDialog(IAsyncTask task, string msg)
        {
            Window win = Application.Current.MainWindow;
            TaskDialog pdlg = new TaskDialog { 
                Owner = win,
                Left = win.Left,
                Width = win.ActualWidth,
                Top = win.Top,
                Height = win.ActualHeight 
            };

            if (!string.IsNullOrEmpty(msg))
            {
                pdlg.title.Text = msg;
            }

            bool finished = false;
            task.TaskStatusChanged += (o, e) => {
                finished = true;
                pdlg.Close();
            };

            task.TaskWithProgress();

            if (!finished)
            {
                pdlg.ShowDialog();
            }
            // Unlike the callback variant, the cancel decision here rests on the local flag and
            // not on a status read from the task.
            if (!finished)
            {
                task.TaskCancel();
            }
        }

        void Button_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusing the cancel button on load lets Enter or Space activate it at once.
            cancelButton.Focus();
        }
    }
}
