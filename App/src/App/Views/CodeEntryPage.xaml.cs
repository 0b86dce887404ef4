using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Views {
    sealed partial class CodeEntryPage : HelpPanel, IItemSource {
        private static int staticCounter;
        readonly System.Windows.Threading.DispatcherTimer refreshTimer;
        readonly int stepIndex;
        string lastText;

        public CodeEntryPage(int stepIndex) {
            this.stepIndex = stepIndex;

            InitializeComponent();
            refreshTimer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromSeconds(0.25), System.Windows.Threading.DispatcherPriority.SystemIdle, new EventHandler(OnRefreshTick), this.Dispatcher);
            refreshTimer.Start();
        }

        void OnPasteClick(object sender, System.Windows.RoutedEventArgs e) {
            string text;
            if (zensaNix.ClipboardHelper.TryGetText(out text)) {
                text = (text ?? string.Empty).Trim();
                if (!string.IsNullOrEmpty(text)) {
                    codeTextBox.Text = text;
                    codeTextBox.Foreground = Brushes.Black;
                    OnRefreshTick(this, EventArgs.Empty);
                }
            }
        }

        void OnCodeGotFocus(object sender, System.Windows.RoutedEventArgs e) {
            if (codeTextBox.Text == ResourceStrings4.GetString(-194513267)) {
                codeTextBox.Foreground = Brushes.Black;
                codeTextBox.Text = string.Empty;
            }
        }

        void OnCodeLostFocus(object sender, System.Windows.RoutedEventArgs e) {
            CodeEntryPage page;
            {
                page = this;
            }

            if (page.codeTextBox.Text.Trim().Length != 0)
                ;
            else {
                CodeEntryPage target;
                target = this;
                target.codeTextBox.Foreground = Brushes.DarkGray;
                target.codeTextBox.Text = ResourceStrings4.GetString(-194513267);
            }
        }

        void OnRefreshTick(object sender, EventArgs e) {
            ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "J@)boYd(KN", new object[] { this, sender, e });
        }

        void OnNotifyClick(object sender, System.Windows.RoutedEventArgs e) {
            ScriptBridge.Notify(ResourceStrings4.GetString(-194520930), stepIndex);
        }

        IRootContent IItemSource.GetItemInfo() {
            return default(IRootContent);
        }

        string IItemSource.GetItemName() {
            return (string)ResourceLoader.GetInvoker().Evaluate(ResourceLoader.GetResourceStream(), "", new object[] { this });
        }

        void IItemSource.Start() {
            ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "fsJ2sYd(K8", new object[] { this });
        }

        IItemSource IItemSource.Duplicate() {
            return (IItemSource)ResourceLoader.GetInvoker().Evaluate(ResourceLoader.GetResourceStream(), "", new object[] { this });
        }

        bool IItemSource.IsRunning() {
            return true;
        }

        void IItemSource.AddFinished(EventHandler handler) {
        }

        void IItemSource.RemoveFinished(EventHandler handler) {
        }

        void OnOpenLinkClick(object sender, System.Windows.RoutedEventArgs e) {
            string text;
            text = linkText.Text;
            if (!string.IsNullOrWhiteSpace(text)) {
                System.Diagnostics.Process.Start(ResourceStrings4.GetString(-194514677) + text);
            }
        }
    }
}
