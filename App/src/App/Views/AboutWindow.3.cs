using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace App.Views
{
    internal sealed class AboutWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        private int currentIndex;

        internal System.Windows.Controls.TextBlock titleTextBlock;

        internal System.Windows.Controls.Grid imageGrid;

        internal System.Windows.Controls.Image PreviewImage1;

        internal System.Windows.Controls.Image PreviewImage2;

        internal System.Windows.Controls.Image PreviewImage3;

        internal System.Windows.Controls.Image PreviewImage4;

        internal System.Windows.Controls.Image PreviewImage5;

        internal System.Windows.Controls.Image PreviewImage6;

        internal System.Windows.Controls.Image PreviewImage7;

        internal System.Windows.Controls.StackPanel brandingPanel;

        internal System.Windows.Controls.TextBlock versionInfoTextBlock;

        internal System.Windows.Controls.Button changelogButton;

        internal System.Windows.Controls.Button ActionButton2;

        internal System.Windows.Controls.Button ActionButton3;

        internal System.Windows.Controls.Button closeButton;

        internal System.Windows.Controls.TextBlock copyright2;

        internal System.Windows.Documents.Hyperlink link1;

        internal System.Windows.Controls.TextBlock poweredByText;

        private bool _contentLoaded;

        public AboutWindow()
        {
            InitializeComponent();
        }

        private OptionsRecord Options { get; set; }

        private IEnumerable<System.Windows.Controls.Image> GetImages()
        {
            foreach (object child in imageGrid.Children)
            {
                System.Windows.Controls.Image image = child as System.Windows.Controls.Image;
                if (image != null)
                {
                    yield return image;
                }
            }
        }

        internal static bool EvaluateScript(Window owner, ErrorReport report, int code)
        {
            object[] args = new object[3];
            args[0] = owner;
            args[1] = report;
            args[2] = code;
            return (bool)ResourceLoader.GetInvoker().Evaluate(ResourceLoader.GetResourceStream(), "", args);
        }

        private static Visibility GetDetailVisibility(ErrorReport report, ErrorDetails detail)
        {
            if ((report.GetDetails() & detail) != 0)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string uri = e.Uri.ToString();
            try
            {
                Process.Start(new ProcessStartInfo(uri));
            }
            catch (Exception)
            {
            }
            e.Handled = true;
        }

        private void ChangelogButton_Click(object sender, RoutedEventArgs e)
        {
            object[] args = new object[3];
            args[0] = this;
            args[1] = sender;
            args[2] = e;
            ScriptEngine engine = ResourceLoader.GetInvoker();
            Stream stream = ResourceLoader.GetResourceStream();
            engine.Run(stream, ":q*mBYd(M!", args);
        }

        private void ActionButton2_Click(object sender, RoutedEventArgs e)
        {
            object[] args = new object[3];
            args[0] = this;
            args[1] = sender;
            args[2] = e;
            ScriptEngine engine = ResourceLoader.GetInvoker();
            Stream stream = ResourceLoader.GetResourceStream();
            engine.Run(stream, "A[f+WYd(M&", args);
        }

        private void ActionButton3_Click(object sender, RoutedEventArgs e)
        {
            object[] args = new object[3];
            args[0] = this;
            args[1] = sender;
            args[2] = e;
            ScriptEngine engine = ResourceLoader.GetInvoker();
            Stream stream = ResourceLoader.GetResourceStream();
            engine.Run(stream, "<k#NHYd(L]", args);
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/ixmeDex;component/av.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                this.titleTextBlock = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 2:
                this.imageGrid = ((System.Windows.Controls.Grid)(target));
                return;
            case 3:
                this.PreviewImage1 = ((System.Windows.Controls.Image)(target));
                return;
            case 4:
                this.PreviewImage2 = ((System.Windows.Controls.Image)(target));
                return;
            case 5:
                this.PreviewImage3 = ((System.Windows.Controls.Image)(target));
                return;
            case 6:
                this.PreviewImage4 = ((System.Windows.Controls.Image)(target));
                return;
            case 7:
                this.PreviewImage5 = ((System.Windows.Controls.Image)(target));
                return;
            case 8:
                this.PreviewImage6 = ((System.Windows.Controls.Image)(target));
                return;
            case 9:
                this.PreviewImage7 = ((System.Windows.Controls.Image)(target));
                return;
            case 10:
                this.brandingPanel = ((System.Windows.Controls.StackPanel)(target));
                return;
            case 11:
                this.versionInfoTextBlock = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 12:
                this.changelogButton = ((System.Windows.Controls.Button)(target));
                this.changelogButton.Click += new System.Windows.RoutedEventHandler(this.ChangelogButton_Click);
                return;
            case 13:
                this.ActionButton2 = ((System.Windows.Controls.Button)(target));
                this.ActionButton2.Click += new System.Windows.RoutedEventHandler(this.ActionButton2_Click);
                return;
            case 14:
                this.ActionButton3 = ((System.Windows.Controls.Button)(target));
                this.ActionButton3.Click += new System.Windows.RoutedEventHandler(this.ActionButton3_Click);
                return;
            case 15:
                this.closeButton = ((System.Windows.Controls.Button)(target));
                return;
            case 16:
                this.copyright2 = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 17:
                this.link1 = ((System.Windows.Documents.Hyperlink)(target));
                this.link1.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(this.Hyperlink_RequestNavigate);
                return;
            case 18:
                this.poweredByText = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 19:
                ((System.Windows.Documents.Hyperlink)(target)).RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(this.Hyperlink_RequestNavigate);
                return;
            default:
                this._contentLoaded = true;
                return;
            }
        }

        private sealed class NameFilter
        {
            public Dictionary<ErrorSource, string> NameMap;

            public ErrorReport Item;

            internal bool MatchesName(System.Windows.Controls.Image image)
            {
                return image.Name == NameMap[Item.GetContext()];
            }
        }
    }
}
