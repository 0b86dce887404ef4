/*
 * Shows a contact form page that implements IClipboardSource. It has a fixed title, always reports
 * itself complete, focuses the name box when activated, and asks an embedded script, passed this
 * dialog, for the following page. The nested ContactData takes a trimmed snapshot of the form
 * fields. Its Validate checks them in order, selecting and focusing the first field that fails and
 * returning that field's message.
 */
namespace App.CameraControls
{
    using cytaRia;

    internal sealed partial class ContactInfoDialog : ViewBase, IClipboardSource
    {
        private readonly int _result;

        public ContactInfoDialog(
            int result)
        {
            _result = result;

            InitializeComponent();
        }

        private ContactData CreateContactData()
            =>
            new ContactData(this);

        #region IClipboardSource

        DefaultToken IClipboardSource.GetDefaultToken()
            =>
            DefaultToken.None;

        string IClipboardSource.GetTitle()
            =>
            StringTable.Get(563236001);

        void IClipboardSource.OnActivated()
        {
            nameBox.Focus();
        }

        /// <summary>
        /// The script runner's result is cast to IClipboardSource, so a run that returns an object
        /// of some other type throws InvalidCastException here.
        /// </summary>
        IClipboardSource IClipboardSource.GetNextPage()
            =>
            (IClipboardSource)EmbeddedResources.GetScriptRunner().Invoke(EmbeddedResources.GetScriptStream(), "", new object[] { this });

        bool IClipboardSource.IsComplete()
            =>
            true;

        /// <summary>
        /// Left empty because IsComplete is constant, so there is never a completion change to
        /// report.
        /// </summary>
        void IClipboardSource.AddCompletionChangedHandler(System.EventHandler handler)
        {
        }

        void IClipboardSource.RemoveCompletionChangedHandler(System.EventHandler handler)
        {
        }

        #endregion

        private sealed class ContactData
        {
            private readonly ContactInfoDialog _dialog;

            public readonly bool IsSubscribed;
            public readonly string Name;
            public readonly string EMail;
            public readonly string Company;

            public ContactData(ContactInfoDialog dialog)
            {
                _dialog = dialog;

                // IsChecked is a nullable bool; comparing with true turns an unset state into
                // false.
                IsSubscribed = dialog.subscribeCheckBox.IsChecked == true;
                Name = dialog.nameBox.Text.Trim();
                EMail = dialog.emailBox.Text.Trim();
                Company = dialog.companyBox.Text.Trim();
            }

            public string Validate()
            {
                // Checked on the trimmed value, so " A " becomes "A", length 1, and is rejected.
                if (string.IsNullOrEmpty(Name) ||
                    Name.Length < 2)
                {
                    _dialog.nameBox.SelectAll();
                    _dialog.nameBox.Focus();

                    return StringTable.Get(563235949);
                }

                if (string.IsNullOrEmpty(EMail) ||
                    !EMailValidator.IsValid(EMail))
                {
                    _dialog.emailBox.SelectAll();
                    _dialog.emailBox.Focus();

                    return StringTable.Get(563235924);
                }

                // Role-based addresses are refused only when the subscription box is ticked;
                // otherwise any address passing IsValid is accepted.
                if (IsSubscribed && EMailValidator.IsRoleBased(EMail))
                {
                    _dialog.emailBox.SelectAll();
                    _dialog.emailBox.Focus();

                    return StringTable.Get(563235857);
                }

                // Null signals that all three checks passed.
                return null;
            }
        }
    }
}
