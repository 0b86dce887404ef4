/*
 * Collects a name, an email address, free-text details and one checkbox on a XAML-backed page, and
 * checks them before use. InitializeComponent loads the markup, and WPF then calls Connect to hand
 * each named element to its field, so the control fields are only usable once the constructor has
 * run. ReadInput takes a snapshot of the trimmed control values as a FormInput. Its Validate
 * method reports the first problem as a looked-up message and moves focus to the box at fault.
 */
namespace App.Ui
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;

    internal sealed partial class ContactFormPage : PageBase, System.Windows.Markup.IComponentConnector, IPageHost
    {
        private readonly int mode;
        internal TextBox nameBox;
        internal TextBox emailBox;
        internal TextBox detailsBox;
        internal TextBlock infoText1;
        internal TextBlock infoText2;
        internal TextBlock infoText3;
        internal CheckBox optionCheckBox;
        internal TextBlock statusText;
        private bool contentLoaded;

        public ContactFormPage(int mode)
        {
            this.mode = mode;
            this.InitializeComponent();
        }

        /// <summary>
        /// Builds a new snapshot on each call, so later edits to the controls do not change a
        /// FormInput already taken.
        /// </summary>
        private FormInput ReadInput() => new FormInput(this);

        PageState IPageHost.__n8e7214e86604d3936ab9eb78() => default(PageState);
        string IPageHost.__n7b8b54c2bc99ac3735ba68da() => LookupStrings.fys(-1053669116);
        void IPageHost.__nc28804425741e2f98ca434c3() => this.nameBox.Focus();
        IPageHost IPageHost.__n2fbf8f446c09d3852cb9d0cf() => ((IPageHost)ResourceAccess.fos().ckv(ResourceAccess.fot(), "ZaWS#9heDZ", new object[] { this }, null, null));
        bool IPageHost.__ne1c13f009c0ed944ff008730() => true;
        /// <summary>
        /// Neither handler-taking member stores or subscribes the handler it receives.
        /// </summary>
        void IPageHost.__na1aec2f065f897e39acfaa7b(EventHandler handler) {}
        void IPageHost.__na51e57cc10e1730d79a7613e(EventHandler handler) {}

        /// <summary>
        /// The contentLoaded guard turns repeated calls into no-ops, so the markup is loaded into
        /// this instance at most once. LoadComponent is what leads WPF to call Connect for the
        /// connected elements.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(LookupStrings.fys(-1053668896), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Ids 1 to 7 and 9 store the element in a field. Id 8 only subscribes bmx to a
            // hyperlink's RequestNavigate and keeps no reference to the hyperlink. Each known id
            // returns at once, and any other id falls through to the end.
            switch (connectionId)
            {
                default:
                    break;

                case 1:
                    this.nameBox = ((System.Windows.Controls.TextBox)(target));
                    return;

                case 2:
                    this.emailBox = ((System.Windows.Controls.TextBox)(target));
                    return;

                case 3:
                    this.detailsBox = ((System.Windows.Controls.TextBox)(target));
                    return;

                case 4:
                    this.infoText1 = ((System.Windows.Controls.TextBlock)(target));
                    return;

                case 5:
                    this.infoText2 = ((System.Windows.Controls.TextBlock)(target));
                    return;

                case 6:
                    this.infoText3 = ((System.Windows.Controls.TextBlock)(target));
                    return;

                case 7:
                    this.optionCheckBox = ((System.Windows.Controls.CheckBox)(target));
                    return;

                case 8:
                    ((System.Windows.Documents.Hyperlink)(target)).RequestNavigate +=
                    new System.Windows.Navigation.RequestNavigateEventHandler(this.bmx);
                    return;

                case 9:
                    this.statusText = ((System.Windows.Controls.TextBlock)(target));
                    return;
            }

            contentLoaded = true;
        }

        /// <summary>
        /// Read-only snapshot of the form. It keeps the owning page so that Validate can select and
        /// focus the box that failed.
        /// </summary>
        private sealed class FormInput
        {
            private readonly
              ContactFormPage owner;

            public readonly bool OptionChecked;

            public readonly string
                FullName,
                Email,
                Details;

            public FormInput(ContactFormPage page)
            {
                owner = page;

                bool? isChecked = page.optionCheckBox.IsChecked;

                // True only when IsChecked is true. Unchecked gives false, and a null
                // (indeterminate) state also gives false through GetValueOrDefault, so HasValue is
                // only read when it is already true.
                OptionChecked =
                (((isChecked.GetValueOrDefault())) ?
                ((isChecked.HasValue)) :
                false);

                FullName = page.nameBox.Text.Trim();

                Email = page.emailBox.Text.Trim();

                Details = page.detailsBox.Text.Trim();
            }

            /// <summary>
            /// Checks in a fixed order (name, address format, then role-based address) and stops at
            /// the first failure, returning its message. Null means every check passed. The failing
            /// box gets its text selected and focused so it can be retyped at once.
            /// </summary>
            public string Validate()
            {
                // Counted after trimming: "Al" passes, while "A", "  A " or all spaces fail.
                if (
                    String.IsNullOrEmpty(this.FullName) ||
                   (((this.FullName).Length) < 2))
                {
                    owner.nameBox.SelectAll();
                    owner.nameBox.Focus();
                    return LookupStrings.fys(-1053669176);
                }

                if (((((String.IsNullOrEmpty(Email)) ||
                (!cytaRia.EMailValidator.IsValid(Email))))))
                {
                    owner.emailBox.SelectAll();
                    owner.emailBox.Focus();
                    return LookupStrings.fys(-1053669231);
                }

                // Reached only when the address already passed the format check. With the checkbox
                // unchecked, a role-based address is accepted.
                if (OptionChecked && cytaRia.EMailValidator.IsRoleBased(Email))
                {
                    owner.emailBox.SelectAll();
                    owner.emailBox.Focus();
                    return LookupStrings.fys(-1053669036);
                }

                return null;
            }
        }
    }
}
