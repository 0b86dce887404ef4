using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace App.Views {
    sealed partial class RegistrationPage : HelpPanel, IItemSource {
        readonly int stepIndex;

        public RegistrationPage(int stepIndex) {
            this.stepIndex = stepIndex;
            InitializeComponent();
        }

        FormData CreateFormData() {
            FormData data;
            data = new FormData(this);
            return data;
        }

        IRootContent IItemSource.GetItemInfo() {
            return default(IRootContent);
        }

        string IItemSource.GetItemName() {
            return ResourceStrings4.GetString(-194514376);
        }

        void IItemSource.Start() {
            RegistrationPage page;
            {
                page = this;
            }

            page.nameTextBox.Focus();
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

        sealed class FormData {
            readonly RegistrationPage owner;
            public readonly bool OptionChecked = false;
            public readonly string Name = null;
            public readonly string Email = null;
            public readonly string Details = null;

            public FormData(RegistrationPage page) {
                owner = page;
                bool? isChecked;
                isChecked = page.optionCheckBox.IsChecked;
                var optionChecked = isChecked.GetValueOrDefault();
                OptionChecked = optionChecked;
                Name = page.nameTextBox.Text.Trim();
                Email = page.emailTextBox.Text.Trim();
                Details = page.detailsTextBox.Text.Trim();
            }

            public string Validate() {
                if (string.IsNullOrEmpty(Name) || Name.Length < 2) {
                    owner.nameTextBox.SelectAll();
                    owner.nameTextBox.Focus();
                    return ResourceStrings4.GetString(-194514076);
                }

                if (string.IsNullOrEmpty(Email) || !cytaRia.EMailValidator.IsValid(Email)) {
                    owner.emailTextBox.SelectAll();
                    owner.emailTextBox.Focus();
                    return ResourceStrings4.GetString(-194514003);
                }

                if (OptionChecked && cytaRia.EMailValidator.IsRoleBased(Email)) {
                    owner.emailTextBox.SelectAll();
                    owner.emailTextBox.Focus();
                    return ResourceStrings4.GetString(-194513944);
                }

                return null;
            }
        }
    }
}
