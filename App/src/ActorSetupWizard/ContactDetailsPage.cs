using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using cytaRia;

namespace ActorSetupWizard {
    internal sealed class ContactDetailsPage : ViewBase, IStatusSource, IComponentConnector {
        private readonly int _debugCount;
        internal TextBox nameTextBox;
        internal TextBox emailTextBox;
        internal TextBox organizationTextBox;
        internal TextBlock headerLabel;
        internal TextBlock descriptionLabel;
        internal TextBlock referenceLabel;
        internal CheckBox roleAddressCheckBox;
        internal TextBlock hintLabel;

        private bool _contentLoaded;

        public ContactDetailsPage(int debugCount) {
            _debugCount = debugCount;
            InitializeComponent();
        }

        private FormSnapshot CreateSnapshot() {
            return new FormSnapshot(this);
        }

        StatusKind IStatusSource.GetStatusKind() {
            return StatusKind.None;
        }

        string IStatusSource.GetCaption() {
            return ResourceStrings4.GetString(-1721267672);
        }

        void IStatusSource.Activate() {
            nameTextBox.Focus();
        }

        IStatusSource IStatusSource.GetNextPage() {
            return (IStatusSource) ChannelFactory.GetInstance()
                .CreateInstance(ChannelFactory.GetTargetType(), "H[9u(IsqlV", new object[1] {this});
        }

        bool IStatusSource.CanGoBack() {
            return true;
        }

        void IStatusSource.AddCanGoBackChangedHandler(EventHandler handler) {}

        void IStatusSource.RemoveCanGoBackChangedHandler(EventHandler handler) {}

        private sealed class FormSnapshot {
            private readonly ContactDetailsPage _owner;
            public readonly bool AllowRoleAddress;
            public readonly string Name;
            public readonly string Email;
            public readonly string Organization;

            public FormSnapshot(ContactDetailsPage owner) {
                _owner = owner;

                var num = owner.roleAddressCheckBox.IsChecked;
                AllowRoleAddress = num.GetValueOrDefault() == true && num.HasValue;
                Name = owner.nameTextBox.Text.Trim();
                Email = owner.emailTextBox.Text.Trim();
                Organization = owner.organizationTextBox.Text.Trim();
            }

            public string Validate() {
                if (string.IsNullOrEmpty(Name) || Name.Length < 2) {
                    _owner.nameTextBox.SelectAll();
                    _owner.nameTextBox.Focus();
                    return ResourceStrings4.GetString(-1721267476);
                }

                if (string.IsNullOrEmpty(Email) || !EMailValidator.IsValid(Email)) {
                    _owner.emailTextBox.SelectAll();
                    _owner.emailTextBox.Focus();
                    return ResourceStrings4.GetString(-1721267547);
                }

                if (AllowRoleAddress && EMailValidator.IsRoleBased(Email)) {
                    _owner.emailTextBox.SelectAll();
                    _owner.emailTextBox.Focus();
                    return ResourceStrings4.GetString(-1721267624);
                }

                return null;
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }

            _contentLoaded = true;

            Uri resourceLocater = new Uri(ResourceStrings4.GetString(-1721267244), UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 1:
                    nameTextBox = (TextBox) target;
                    break;
                case 2:
                    emailTextBox = (TextBox) target;
                    break;
                case 3:
                    organizationTextBox = (TextBox) target;
                    break;
                case 4:
                    headerLabel = (TextBlock) target;
                    break;
                case 5:
                    descriptionLabel = (TextBlock) target;
                    break;
                case 6:
                    referenceLabel = (TextBlock) target;
                    break;
                case 7:
                    roleAddressCheckBox = (CheckBox) target;
                    break;
                case 8:
                    ((Hyperlink) target).RequestNavigate += OnRequestNavigate;
                    break;
                case 9:
                    hintLabel = (TextBlock) target;
                    break;
                default:
                    _contentLoaded = true;
                    break;
            }
        }
    }
}
