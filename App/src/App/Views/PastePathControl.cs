/*
 * Hosts a text box for a path, filled by pasting or by a paste link, and reports through
 * IHostComponent whether it holds text. Both fill routes go through TrySetText, which trims the
 * input and rejects empty results with a beep. Accepted text reaches the box, OnTextChanged
 * recomputes the has-text flag, and SetHasText raises hasTextChanged only when that flag flips.
 */
using zensaNix;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace App.Views
{
    sealed partial class PastePathControl : IHostBase, IHostComponent
    {
        public new static readonly string ComponentId = "CC9D365D-B165-44A9-9784-A72E67A13567";
        readonly int index;
        bool hasText;
        EventHandler hasTextChanged;

        public PastePathControl(int index)
        {
            this.index = index;
            InitializeComponent();
            // The normal paste is cancelled and replaced: the box receives the custom string data
            // the helper reads from the pasted data object, trimmed, instead of the default text.
            DataObject.AddPastingHandler(textBox, (sender, args) =>
            {
                args.Handled = true;
                args.CancelCommand();
                if (!TrySetText(() => { ClipboardHelper.TryGetCustomData<string>(args.SourceDataObject, out var text); return text; }))
                {
                    Console.Beep();
                }
            });
        }
        private string GetPlainText()
        {
            // Removes Bold and Italic tags before the emptiness check, so a box holding only
            // "<Bold></Bold>" counts as having no text.
            return textBox.Text.Replace("<Bold>", string.Empty).Replace("</Bold>", string.Empty).Replace("<Italic>", string.Empty).Replace("</Italic>", string.Empty);
        }
        private void OnHostLinkNavigate(object sender, RequestNavigateEventArgs e)
        {
            ResourceLoader.oam().hsx(ResourceLoader.oan(), "+*7Se#6tJ=", new object[] { this, sender, e });
        }
        private void OnPasteLinkNavigate(object sender, RequestNavigateEventArgs e)
        {
            e.Handled = true;
            if (!TrySetText(() => { ClipboardHelper.TryGetText(out var text); return text; }))
            {
                Console.Beep();
            }
        }
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            SetHasText(!string.IsNullOrEmpty(GetPlainText()));
        }
        bool TrySetText(Func<string> getText)
        {
            // A null source becomes empty. Whitespace-only input such as "  " trims to empty, so
            // the box keeps its old text and false is returned.
            var text = (getText() ?? string.Empty).Trim();
            if (!string.IsNullOrEmpty(text))
            {
                textBox.Text = text;
                return true;
            }
            return false;
        }

        bool HasText()
        {
            return hasText;
        }
        void SetHasText(bool value)
        {
            // Comparing first means subscribers hear only real transitions, not every keystroke.
            if ((value) != hasText)
            {
                hasText = value;
                if (hasTextChanged != null)
                {
                    hasTextChanged(this, EventArgs.Empty);
                }
            }
        }
        HostHandle IHostComponent.GetInitialState()
        {
            return default(HostHandle);
        }
        string IHostComponent.GetPathFromHost()
        {
            return (string)ResourceLoader.oam().hor(ResourceLoader.oan(), "", new object[] { this });
        }
        void IHostComponent.FocusTextBox()
        {
            textBox.Focus();
        }
        IHostComponent IHostComponent.GetPathHost()
        {
            return this;
        }
        bool IHostComponent.GetHasText()
        {
            return HasText();
        }
        /// <summary>
        /// These two methods stand in for an event's add and remove accessors, so consumers can
        /// subscribe through the interface.
        /// </summary>
        void IHostComponent.AddHasTextChanged(EventHandler value) { hasTextChanged += value; }
        void IHostComponent.RemoveHasTextChanged(EventHandler value) { hasTextChanged -= value; }
    }
}
