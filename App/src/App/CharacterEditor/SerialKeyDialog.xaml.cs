/*
 * Dialog that takes one piece of key text and reports its validity to callers through
 * IValidationView. Text reaches the box by typing, by an intercepted paste that replaces the whole
 * content, or by a hyperlink that reads the clipboard. Each text change strips four looked-up
 * substrings, and the text counts as valid when anything remains. Listeners are told only when
 * validity flips.
 */
using System;
using System.Windows;
using zensaNix;

namespace App.CharacterEditor
{
    /// <summary>
    /// Interaction logic for SerialKeyDialog.xaml
    /// </summary>
    internal sealed partial class SerialKeyDialog : DialogBase, IValidationView
    {
        #region data members

        private readonly int _NinjaProjectFilterLevel;

        /// <summary>
        /// Whether the entered text is valid.
        /// </summary>
        private bool _IsPathValid;

        /// <summary>
        /// Event invoked whenever the validity of the entered text changes
        /// </summary>
        private EventHandler _IsPathValidChanged;

        public static readonly string HelpLabelText = StringLookup.dmm(-271395817);

        #endregion // data members

        #region public methods

        public SerialKeyDialog(int NinjaProjectFilterLevel)
        {
            _NinjaProjectFilterLevel = NinjaProjectFilterLevel;

            InitializeComponent();
            // The default paste is marked handled and cancelled, so nothing is inserted at the
            // caret. Instead, the trimmed text from the pasted data object replaces the whole
            // content; an empty or whitespace-only paste beeps and leaves the text unchanged.
            DataObject.AddPastingHandler(inputTextBox, (s, e) =>
            {
                PasteContext dataClass = new PasteContext();
                dataClass.pasteArgs = e;
                dataClass.pasteArgs.Handled = true;
                dataClass.pasteArgs.CancelCommand();

                if (!TryPasteText(dataClass.GetPastedText))
                {
                    System.Console.Beep();
                }
            });
        }

        #endregion // public methods

        #region private methods

        private string GetPath()
        {
            // Removes every occurrence of each of the four looked-up strings in turn; the
            // remainder is both the validated text and what GetText returns.
            var myPath = inputTextBox.Text.Replace(
                StringLookup.dmm(-271430052), string.Empty).Replace(
                StringLookup.dmm(-271441691), string.Empty).Replace(
                StringLookup.dmm(-271441884), string.Empty).Replace(
                StringLookup.dmm(-271441706), string.Empty);

            return myPath;
        }

        #region PasteCommand

        private bool TryPasteText(Func<string> getText)
        {
            // Null is treated as empty and whitespace is trimmed; only non-empty text is written,
            // so a failed read never clears the box.
            string text = (getText() ?? string.Empty).Trim();
            if (!string.IsNullOrEmpty(text))
            {
                inputTextBox.Text = text;
                return true;
            }
            return false;
        }

        private void PasteHyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Handling the event stops the hyperlink from navigating. A failed clipboard read
            // leaves text null, which TryPasteText rejects with a beep.
            e.Handled = true;
            if (!TryPasteText(() =>
            {
                string text;
                ClipboardHelper.TryGetText(out text);
                return text;
            }))
            {
                System.Console.Beep();
            }
        }

        #endregion PasteCommand

        #endregion // private methods

        #region IValidationView public methods

        SourceDescriptor IValidationView.GetSourceDescriptor()
        {
            return default(SourceDescriptor);
        }

        string IValidationView.GetText()
        {
            return GetPath();
        }

        void IValidationView.FocusInput()
        {
            inputTextBox.Focus();
        }

        IValidationView IValidationView.GetView()
        {
            return this;
        }

        bool IValidationView.IsValid()
        {
            return _IsPathValid;
        }

        void IValidationView.AddValidChangedHandler(EventHandler handler)
        {
            _IsPathValidChanged += handler;
        }

        void IValidationView.RemoveValidChangedHandler(EventHandler handler)
        {
            _IsPathValidChanged -= handler;
        }

        #endregion // IValidationView public methods

        #region event handlers

        private void InputTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            bool isPathValid;
            // The field starts false, so the first non-empty text raises the event; later edits
            // raise it only when validity actually changes.
            if (string.IsNullOrEmpty(GetPath()))
            {
                isPathValid = false;
            }
            else
            {
                isPathValid = true;
            }

            if (isPathValid != _IsPathValid)
            {
                _IsPathValid = isPathValid;
                if (_IsPathValidChanged != null)
                    _IsPathValidChanged(this, EventArgs.Empty);
            }
        }

        #endregion 

        private sealed class PasteContext
        {
            public DataObjectPastingEventArgs pasteArgs;

            internal string GetPastedText()
            {
                string text;
                // The success result of TryGetCustomData is ignored, so whatever it leaves in text
                // is returned.
                ClipboardHelper.TryGetCustomData<string>(pasteArgs.SourceDataObject, out text);
                return text;
            }
        }
    }
}
