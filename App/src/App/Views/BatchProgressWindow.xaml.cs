using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Views {
    sealed partial class BatchProgressWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x80000;

        readonly BatchProcessor processor;
        bool closeAllowed = false;

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
        static extern int GetWindowLong(IntPtr windowHandle, int index);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        static extern int SetWindowLong(IntPtr windowHandle, int index, int value);

        public BatchProgressWindow() {
            InitializeComponent();
        }

        internal BatchProgressWindow(BatchProcessor processor) : this() {
            this.processor = processor;
            processor.AddFinishedHandler(new System.EventHandler(delegate (object sender, EventArgs e) {
                closeAllowed = true;
                MainApplication.PumpMessages();
                Close();
            }));

            this.DataContext = processor;
        }

        void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            var handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~WS_SYSMENU);

            if (processor != null) {
                MainApplication.PumpMessages();
                processor.LogStarted();
            }
        }

        void OnStopClick(object sender, System.Windows.RoutedEventArgs e) {
            if (processor != null) {
                processor.LogCompleted();
            }
            else {
                BatchProgressWindow window;
                window = this;
                window.closeAllowed = true;
                MainApplication.PumpMessages();
                window.Close();
            }
        }

        void OnMinimizeClick(object sender, System.Windows.RoutedEventArgs e) {
            MainApplication.GetCurrent().MainWindow.WindowState = System.Windows.WindowState.Minimized;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            base.OnClosing(e);
            if (!closeAllowed) {
                var currentProcessor = processor;
                if (currentProcessor != null) {
                    currentProcessor.LogCompleted();
                    e.Cancel = true;
                }
            }
        }
    }
}
