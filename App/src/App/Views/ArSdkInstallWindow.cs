using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace App.Views {
    /// <summary>
    /// Window that shows the state of the AR SDK installation and offers its download.
    /// </summary>
    public sealed class ArSdkInstallWindow : Window, INotifyPropertyChanged, IComponentConnector {
        private string? nvArVersionInstalled;

        private string? isEnvironmentCompatibleText;

        private bool doNotShow;

        private string? downloadUri;

        private bool contentLoaded;

        private string nvArVersion = "Not Installed";

        public ArSdkInstallWindow() {
            InitializeComponent();
            DataContext = this;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public string NvARVersion {
            get {
                return nvArVersion;
            }
            set {
                nvArVersion = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NvARVersion"));
            }
        }

        public string? NvARVersionInstalled {
            get {
                return nvArVersionInstalled;
            }
            set {
                nvArVersionInstalled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NvARVersionInstalled"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("InstalledVersionVisibility"));
            }
        }

        public Visibility InstalledVersionVisibility {
            get {
                if (string.IsNullOrWhiteSpace(NvARVersionInstalled)) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public string? IsEnvironmentCompatibleText {
            get {
                return isEnvironmentCompatibleText;
            }
            set {
                isEnvironmentCompatibleText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEnvironmentCompatibleText"));
            }
        }

        public bool DoNotShow {
            get {
                return doNotShow;
            }
            set {
                doNotShow = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DoNotShow"));
            }
        }

        public string? DownloadUri {
            get {
                return downloadUri;
            }
            set {
                downloadUri = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DownloadUri"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DownloadButtonVisibility"));
            }
        }

        public Visibility DownloadButtonVisibility {
            get {
                if (string.IsNullOrWhiteSpace(DownloadUri)) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        private void OnHyperlinkRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e) {
            Process.Start(new ProcessStartInfo(((Hyperlink)sender).NavigateUri.ToString()));
            e.Handled = true;
        }

        private void OnDownloadClick(object sender, RoutedEventArgs e) {
            if (string.IsNullOrWhiteSpace(DownloadUri)) {
                Console.Beep();
                return;
            }
            Process.Start(new ProcessStartInfo(DownloadUri));
            e.Handled = true;
        }

        [DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            var resourceLocator = new Uri("aglx.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                ((Hyperlink)target).RequestNavigate += OnHyperlinkRequestNavigate;
                break;
            case 2:
                ((Button)target).Click += OnDownloadClick;
                break;
            default:
                contentLoaded = true;
                break;
            }
        }
    }
}
