using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;
using ixmeDex.NewProjectWizard;

namespace ActorSetupWizard {
    public sealed class FovSettingsPage : WizardPageBase, IWizardPage, IComponentConnector {
        private PanelViewModel _model;
        private bool _contentLoaded;

        public FovSettingsPage() {
            InitializeComponent();
        }

        internal FovSettingsPage(PanelViewModel model)
            : this() {
            _model = model;
            DataContext = model;
        }

        internal PanelViewModel GetActorModel() {
            return _model;
        }

        private void SetModel(PanelViewModel model) {
            _model = model;
        }

        string IWizardPage.GetTitle() {
            return ResourceStrings4.GetString(-1721323558);
        }

        bool IWizardPage.CanFinish() {
            return true;
        }

        void IWizardPage.AddCanFinishChangedHandler(EventHandler handler) {}

        void IWizardPage.RemoveCanFinishChangedHandler(EventHandler handler) {}

        void IWizardPage.Activate() {
            GetActorModel().FovMode = FovMode.None;
            GetActorModel().AutoAdjustFov = false;
        }

        IWizardPage IWizardPage.GetNextPage() {
            return null;
        }

        bool IWizardPage.CanGoBack() {
            return true;
        }

        void IWizardPage.AddCanGoBackChangedHandler(EventHandler handler) {}

        void IWizardPage.RemoveCanGoBackChangedHandler(EventHandler handler) {}

        void IWizardPage.GoBack() {}

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }

            _contentLoaded = true;

            Uri resourceLocater = new Uri(ResourceStrings4.GetString(-1721323530), UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target) {
            _contentLoaded = true;
        }
    }
}
