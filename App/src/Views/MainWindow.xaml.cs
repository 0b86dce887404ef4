/*
 * Serves as one step in an IStateSource sequence. It reports itself as in progress and becomes
 * ready only once SetResult records a result, raising ReadyChanged at that moment. Activation and
 * next-state lookup go to the Resources serializer's Execute, with this window as the only
 * argument.
 */
using System;
using System.Windows;

namespace Views
{
    internal sealed partial class MainWindow : ViewBase, IStateSource
    {
        private EventHandler readyChanged;
        private Action OnOK;
        /// <summary>
        /// Stays null until SetResult runs; IsReady reports only whether it has a value, not
        /// whether it is true.
        /// </summary>
        private bool? result;
        private string resultMessage;

        private void Ok_Button_Click(object sender, RoutedEventArgs e)
        {
            panel.Stop();
            if (OnOK != null)
                OnOK();
        }

        ResultCode IStateSource.GetResultCode()
        {
            return ResultCode.InProgress;
        }

        string IStateSource.GetCaption()
        {
            return ResourceStrings4.GetString(1448557031);
        }

        void IStateSource.Activate()
        {
            global::Views.Resources.GetSerializer().Execute(global::Views.Resources.GetStream(), "BBr&X77B^:", new object[] { this }, null, null);
        }

        IStateSource IStateSource.GetNextState()
        {
            return (IStateSource)global::Views.Resources.GetSerializer().Execute(global::Views.Resources.GetStream(), "eal:$77B^:", new object[] { this }, null, null);
        }

        bool IStateSource.IsReady()
        {
            return result.HasValue;
        }

        event EventHandler IStateSource.ReadyChanged
        {
            add { readyChanged += value; }
            remove { readyChanged -= value; }
        }

        private void SetResult(bool success, string message)
        {
            // Runs on the window's dispatcher, so panel, the fields and ReadyChanged handlers are
            // all touched on the UI thread; subscribers then see IsReady return true.
            Dispatcher.Invoke(new Action(() =>
            {
                panel.Stop();
                result = success;
                resultMessage = message;
                if (readyChanged != null)
                    readyChanged(this, EventArgs.Empty);
            }));
        }
    }
}
