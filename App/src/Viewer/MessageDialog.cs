/*
 * Provides a message window plus static helpers that show, confirm and copy messages. The static
 * helpers and TransformMessage each pack their arguments into an object array and forward it to
 * ScriptLoader.ktv().dwa under a string key. The window loads its layout once through
 * InitializeComponent. Connect then stores the title, button panel, message and button elements
 * and wires the copy button to OnCopyClick, which copies the text held in messageText.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;
namespace Viewer
{
    internal sealed class MessageDialog : Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Text handed unchanged to CopyMessage when the copy button is clicked.
        /// </summary>
        private string messageText;
        internal System.Windows.Controls.TextBlock TitleBlock;
        internal System.Windows.Controls.StackPanel ButtonPanel;
        internal System.Windows.Controls.TextBlock MessageBlock;
        internal System.Windows.Controls.Button CopyButton;
        internal System.Windows.Controls.Button OkButton;
        private bool contentLoaded;
        public static void ShowOwnedMessage(Window owner, string message)
        {
            // Owner comes first and message second in the argument array, and no value is
            // returned.
            ScriptLoader.ktv().dwa(ScriptLoader.ktw(), "\".niEn*f`6", new object[] { owner, message }, null, null);
        }
        public static void CopyMessage(string message)
        {
            ScriptLoader.ktv().dwa(ScriptLoader.ktw(), "-#;i4n*f`6", new object[] { message }, null, null);
        }
        public static bool ShowConfirm(Window owner, string message)
        {
            // The result is unboxed to bool, so the call must return a boxed bool. A null or a
            // value of another type throws.
            return (bool)ScriptLoader.ktv().dwa(ScriptLoader.ktw(), "MJVVEn*f`6", new object[] { owner, message }, null, null);
        }
        private static string TransformMessage(string message)
        {
            return (string)ScriptLoader.ktv().dwa(ScriptLoader.ktw(), "i+MBAn*f`6", new object[] { message }, null, null);
        }
        private void OnCopyClick(object sender, RoutedEventArgs e)
        {
            CopyMessage(this.messageText);
        }
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(1188208227), UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.TitleBlock = (TextBlock)target;
                    return;
                case 2:
                    this.ButtonPanel = (System.Windows.Controls.StackPanel)target;
                    return;
                case 3:
                    this.MessageBlock = (TextBlock)target;
                    return;
                case 4:
                    this.CopyButton = (Button)target;
                    // Only the copy button gets a handler here; OkButton is just stored.
                    this.CopyButton.Click += new RoutedEventHandler(this.OnCopyClick);
                    return;
                case 5:
                    this.OkButton = (Button)target;
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
