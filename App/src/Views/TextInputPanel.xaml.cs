/*
 * Collects text typed or pasted into inputBox and reports itself ready once that text, with four
 * resource-listed substrings removed, is non-empty. Pastes into the box and clicks on the paste
 * link both go through ReadFromClipboard, which trims the text and replaces the box contents,
 * beeping when nothing usable is found. Each text change recomputes InputTextIsValid. Caption and
 * next state come from the Resources serializer, with this panel as argument.
 */
namespace Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;

    internal sealed partial class TextInputPanel : ViewBase, IStateSource
    {
        public static readonly string KeyName = ResourceStrings4.GetString(1448593535);

        private bool inputTextIsValid;

        private EventHandler readyChanged;

        private void Run_PreviewExecuted(object sender, DataObjectPastingEventArgs e)
        {
            // The default paste is cancelled, so the whole box is replaced by the trimmed pasted
            // text instead of inserting it at the caret.
            e.Handled = true;
            e.CancelCommand();
            if (!this.ReadFromClipboard(() =>
            {
                string text;
                Clipboard.TryGetData<string>(e.SourceDataObject, out text);
                return text;
            }))
            {
                Console.Beep();
            }
        }

        private string GetInputText()
        {
            // Stripping these substrings before the emptiness check means text made up only of
            // them counts as empty.
            return this.inputBox.Text.Replace(ResourceStrings4.GetString(1448583155), string.Empty).Replace(ResourceStrings4.GetString(1448584523), string.Empty).Replace(ResourceStrings4.GetString(1448584627), string.Empty).Replace(ResourceStrings4.GetString(1448585225), string.Empty);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
        }

        private void PasteLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            e.Handled = true;
            if (!this.ReadFromClipboard(ReadClipboardText))
            {
                Console.Beep();
            }
        }

        private bool ReadFromClipboard(Func<string> read)
        {
            // A null read counts as empty; whitespace-only text leaves the box unchanged and
            // returns false so the caller beeps.
            string text = (read() ?? string.Empty).Trim();
            if (!string.IsNullOrEmpty(text))
            {
                // Assigning Text fires InputBox_TextChanged, which revalidates the new text.
                this.inputBox.Text = text;
                return true;
            }
            return false;
        }

        bool InputTextIsValid
        {
            get
            {
                return this.inputTextIsValid;
            }
            set
            {
                // An unchanged value raises nothing, so edits that keep validity the same do not
                // notify listeners again.
                if (value != this.inputTextIsValid)
                {
                    this.inputTextIsValid = value;
                    if (this.readyChanged != null)
                        this.readyChanged(this, EventArgs.Empty);
                }
            }
        }

        ResultCode IStateSource.GetResultCode()
        {
            return ResultCode.None;
        }

        string IStateSource.GetCaption()
        {
            return (string)global::Views.Resources.GetSerializer().Execute(global::Views.Resources.GetStream(), "Vhdi577B^:", new object[] { this }, null, null);
        }

        void IStateSource.Activate()
        {
            this.inputBox.Focus();
        }

        IStateSource IStateSource.GetNextState()
        {
            return (IStateSource)global::Views.Resources.GetSerializer().Execute(global::Views.Resources.GetStream(), "ns;j:77B^:", new object[] { this }, null, null);
        }

        bool IStateSource.IsReady()
        {
            return this.InputTextIsValid;
        }

        event EventHandler IStateSource.ReadyChanged
        {
            add { this.readyChanged += value; }
            remove { this.readyChanged -= value; }
        }

        private void InputBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.InputTextIsValid = !string.IsNullOrEmpty(this.GetInputText());
        }

        private static string ReadClipboardText()
        {
            string text;
            Clipboard.TryGetText(out text);
            return text;
        }
    }
}
