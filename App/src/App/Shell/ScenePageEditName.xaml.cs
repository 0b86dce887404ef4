using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace App.Shell
{
    internal sealed class RegistrationForm : awf, IPluginControl, System.Windows.Markup.IComponentConnector
    {
        private readonly int kind;

        internal TextBox NameBox;
        internal TextBox EmailBox;
        internal TextBox CompanyBox;
        internal TextBlock NameLabel;
        internal TextBlock EmailLabel;
        internal TextBlock CompanyLabel;
        internal CheckBox ConsentCheckBox;
        internal TextBlock ConsentLabel;

        public RegistrationForm(int kind)
        {
            this.kind = kind;

            this.InitializeComponent();
        }

        private FormValues CreateFormValues()
        {

            return new FormValues(this);
        }

        er IPluginControl.__nd828bb5fb4513d986c9b00d2()
        {
            return 0;
        }

        string IPluginControl.__nf0d6fc9d3eacc02b273a4ea5()
        {
            return ResourceLookup.tid(913271504);
        }

        void IPluginControl.__nb9739de50553fe63acdf6eab()
        {
            this.NameBox.Focus();
        }

        IPluginControl IPluginControl.__n8a7194771051322bab4f2308()
        {
            return (IPluginControl)HostRegistry.see().egl(HostRegistry.sef(), "']a=VGB\\7T", new object[] { this });
        }

        bool IPluginControl.__nd47ccae6eafb01a8a496582a()
        {
            return true;
        }
        void IPluginControl.__n7fad0961567a85a4c2da5acb(EventHandler handler)
        {
        }

        void IPluginControl.__n547e122056bdf60ce2cb6235(EventHandler handler)
        {
        }

        private sealed class FormValues
        {
            private readonly RegistrationForm form;

            public readonly bool consent;
            public readonly string name;
            public readonly string email;
            public readonly string company;

            public FormValues(RegistrationForm owner)
            {
                form = owner;

                bool? isChecked = owner.ConsentCheckBox.IsChecked;
                consent = isChecked.GetValueOrDefault() && isChecked.HasValue;
                name = owner.NameBox.Text.Trim();
                email = owner.EmailBox.Text.Trim();
                company = owner.CompanyBox.Text.Trim();
            }

            public string Validate()
            {
                if (!string.IsNullOrEmpty(this.name))
                {
                    if (this.name.Length >= 2)
                    {
                        if (string.IsNullOrEmpty(this.email) || !cytaRia.EMailValidator.IsValid(this.email))
                        {
                            this.form.EmailBox.SelectAll();
                            this.form.EmailBox.Focus();
                            return ResourceLookup.tid(913271389);
                        }

                        if (this.consent && cytaRia.EMailValidator.IsRoleBased(this.email))
                        {
                            this.form.EmailBox.SelectAll();
                            this.form.EmailBox.Focus();
                            return ResourceLookup.tid(913271424);
                        }

                        return null;
                    }
                }

                {
                    this.form.NameBox.SelectAll();
                    this.form.NameBox.Focus();
                    return ResourceLookup.tid(913271316);
                }
            }
        }

        private bool contentLoaded = false;

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceLookup.tid(913272076), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0"), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.NameBox = ((System.Windows.Controls.TextBox)(target));
                    return;

                case 2:
                    this.EmailBox = ((System.Windows.Controls.TextBox)(target));
                    return;

                case 3:
                    this.CompanyBox = ((System.Windows.Controls.TextBox)(target));
                    return;

                case 4:
                    this.NameLabel = ((System.Windows.Controls.TextBlock)(target));
                    return;

                case 5:
                    this.EmailLabel = ((System.Windows.Controls.TextBlock)(target));
                    return;

                case 6:
                    this.CompanyLabel = ((System.Windows.Controls.TextBlock)(target));
                    return;

                case 7:
                    this.ConsentCheckBox = ((System.Windows.Controls.CheckBox)(target));
                    return;

                case 8:
                    ((System.Windows.Documents.Hyperlink)(target)).RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(this.rfm);
                    return;

                case 9:
                    this.ConsentLabel = ((System.Windows.Controls.TextBlock)(target));
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
