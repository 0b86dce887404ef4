using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using evveTix.Biomech.Export;

namespace App.Views;

public sealed class BoneDataExportProgressWindow : Window, IComponentConnector {
    [DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
    private static extern int GetWindowLong(nint hWnd, int index);

    [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
    private static extern int SetWindowLong(nint hWnd, int index, int newLong);

    private TextBlock messageText;

    internal ProgressBar Progress;

    private bool contentLoaded;

    public BoneDataExportProgressWindow(BoneDataExporter exporter) {
        InitializeComponent();
        DataContext = exporter;
    }

    private void OnLoaded(object sender, RoutedEventArgs e) {
        var handle = new WindowInteropHelper(this).Handle;
        SetWindowLong(handle, -16, GetWindowLong(handle, -16) & -524289);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent() {
        if (!contentLoaded) {
            contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-194591317), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target) {
        switch (connectionId) {
            case 1:
                ((BoneDataExportProgressWindow)target).Loaded += OnLoaded;
                break;
            case 2:
                messageText = (TextBlock)target;
                break;
            case 3:
                Progress = (ProgressBar)target;
                break;
            default:
                contentLoaded = true;
                break;
        }
    }
}
