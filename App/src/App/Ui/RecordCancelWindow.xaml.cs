/*
 * Shows a window that closes only once it has been allowed to. The delegate registered with
 * vm.gzk, or OK with no vm, sets isClosable, calls AppVersion.meb and closes. Any other close
 * attempt while a vm exists calls vm.gzr and is cancelled. On load, the system menu is removed and
 * vm.gzm is called.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace App.Ui {
internal sealed partial class RecordCancelWindow : Window {
    readonly sq vm;

    /// <summary>
    /// 録画画面を閉じて良いか
    /// </summary>
    bool isClosable;

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    internal RecordCancelWindow(sq vm) : this() {
        this.vm = vm;
        // The flag is set before Close so OnClosing lets this close through instead of cancelling
        // it and calling gzr again.
        vm.gzk(delegate {
            isClosable = true;
            AppVersion.meb();
            this.Close();       
        });
        this.DataContext = vm;
    }

    void RecordCancelWindow_Loaded(object sender, RoutedEventArgs e) {
        var hwnd = new WindowInteropHelper(this).Handle;

        // Remove the system menu so that no close button is shown
        SetWindowLong(hwnd, -16, GetWindowLong(hwnd, -16) & ~0x80000);

        if (vm != null) {
            AppVersion.meb();
            vm.gzm();
        }
    }

    void btn_stop_Click(object sender, RoutedEventArgs e) {
        // This button only minimizes the application's main window; this window and vm are left
        // untouched.
        System.Windows.Application.Current.MainWindow.WindowState = WindowState.Minimized;
    }

    void btn_OK_Click(object sender, RoutedEventArgs e) {
        // With a vm, OK only calls gzr and leaves closing to the gzk delegate.
        if (vm != null) {
            vm.gzr();
            return;
        }
        isClosable = true;
        AppVersion.meb();
        this.Close();
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
        base.OnClosing(e);
        // With no vm, Cancel is never set, so the close goes ahead even while isClosable is false.
        if (!isClosable) {
            if (this.vm != null) {
                vm.gzr();
                e.Cancel = true;
            }
        }
    }
}
}
