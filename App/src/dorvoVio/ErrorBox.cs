/*
 * Builds a crash report from the executing assembly version, the given edition name, the .NET
 * runtime version, the OS version and the exception text. It tries to copy the report to the
 * clipboard, then shows it in a modal window owned by the caller.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;


namespace dorvoVio
{
    public sealed partial class ErrorBox : Window
    {
        /// <summary>
        /// Private, so instances come only from Show.
        /// </summary>
        ErrorBox()
        {
            InitializeComponent();
        }


        public static void Show(Window owner, Exception exception, string editionName)
        {
            // A null editionName prints as "<unknown>". The exception is formatted through its
            // ToString, so its stack trace is part of the text.
            string message = string.Format("ixmeDex version {0} [{1}]\r\n.NET: {2}\r\nOS: {3}\r\n\r\n{4}", 
                Assembly.GetExecutingAssembly().GetName().Version, editionName ?? "<unknown>", Environment.Version, Environment.OSVersion, exception);

            bool clipboardWorked;
            // Clipboard access can throw. A failure only leaves out the extra clipboard sentence
            // below.
            try
            {
                Clipboard.SetText(message);
                clipboardWorked = true;
            }
            catch
            {
                clipboardWorked = false;
            }

            var window = new ErrorBox() { Owner = owner };
            window.info.Text = message;
            if (clipboardWorked)
            {
                window.message2.Text += " For your convenience, this information has been already copied to the Windows clipboard.";
            }

            window.ShowDialog();
        }



        void close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
