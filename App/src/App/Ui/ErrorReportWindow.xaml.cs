/*
 * Builds a plain-text failure report from the executing assembly's version, the caller's context
 * text, the runtime and OS versions, and the exception. It then shows the report in a modal dialog
 * owned by the given window, and adds an extra sentence to the dialog's failure message only when
 * the helper call returns true.
 */
using System;
using System.Windows;

namespace App.Ui
{
    public sealed partial class ErrorReportWindow : Window
    {   public static void ShowErrorReport(Window owner, Exception ex, string message)
        {
            var errorMessageTemplate = @"dorvoVio Version: {0} 
Additional Context: {1}
.Net Version: {2} OS: {3}
Exception: {4}";

            string errorReport;

            errorReport = string.Format(errorMessageTemplate,
                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version,
                message ?? "",
                System.Environment.Version,
                System.Environment.OSVersion,
                ex);

            bool fUploaded;
            // If the helper throws, this counts the same as a false result, so the dialog still
            // opens and shows the report.
            try
            {
                 fUploaded = ClipboardHelper.mqw(errorReport);
            }
            catch
            {
                fUploaded = false;                
            }

            var dlg = new ErrorReportWindow { Owner = owner };
            dlg.ErrorMessageText.Text = errorReport;

            if (fUploaded) {
                dlg.FailureMessage.Text += @" This failure report has been sent to jaldeRo developers.";
            }

            dlg.ShowDialog();	    
	    }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
