/*
 * A wizard page with no validation of its own: it always allows moving forward and back, and its
 * can-go-next and can-go-back subscriptions do nothing because those answers never change. It
 * keeps the panel view model passed to its constructor, uses it as the DataContext, and sets that
 * model's field-of-view mode on every entry. It returns no next page, and its markup is loaded
 * once in InitializeComponent.
 */
namespace ActorSetupWizard
{
    using System;
    using System.Windows;
    using System.Windows.Markup;

    public sealed class ProjectWizardPage : WizardPageBase, IWizardPage, System.Windows.Markup.IComponentConnector
    {
        private PanelViewModel viewModel;
        private bool _contentLoaded;

        public ProjectWizardPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The same view model is kept for OnEnter and used as the binding context.
        /// </summary>
        internal ProjectWizardPage(PanelViewModel viewModel) : this()
        {
            // The parameterless constructor runs first, so the markup is loaded before the
            // DataContext is assigned.
            PanelViewModel item = viewModel;
            this.SetViewModel(viewModel);
            PanelViewModel dataContext = item;
            base.DataContext = dataContext;
        }

        /// <summary>
        /// Stays null for a page built with the parameterless constructor, and OnEnter dereferences
        /// it, so such a page must not be entered.
        /// </summary>
        internal PanelViewModel GetViewModel()
        {
            return this.viewModel;
        }

        private void SetViewModel(PanelViewModel value)
        {
            this.viewModel = value;
        }

        string IWizardPage.GetTitle()
        {
            return ResourceStrings4.GetString(-1721323723);
        }

        bool IWizardPage.CanGoNext()
        {
            return true;
        }

        void IWizardPage.AddCanGoNextChanged(EventHandler value)
        {
        }

        void IWizardPage.RemoveCanGoNextChanged(EventHandler value)
        {
        }

        /// <summary>
        /// Every entry to this page resets the field-of-view mode, overwriting any earlier choice.
        /// </summary>
        void IWizardPage.OnEnter()
        {
            this.GetViewModel().FovMode = ixmeDex.NewProjectWizard.FovMode.PsEyeWide;
        }

        /// <summary>
        /// Null marks this as the last page.
        /// </summary>
        IWizardPage IWizardPage.GetNextPage()
        {
            return null;
        }

        bool IWizardPage.CanGoBack()
        {
            return true;
        }

        void IWizardPage.AddCanGoBackChanged(EventHandler value)
        {
        }

        void IWizardPage.RemoveCanGoBackChanged(EventHandler value)
        {
        }

        void IWizardPage.OnLeave()
        {
        }

        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Uri resourceLocator = new Uri(ResourceStrings4.GetString(-1721325360), UriKind.Relative);
                System.Windows.Application.LoadComponent(this, resourceLocator);
            }
        }

        /// <summary>
        /// No element in the markup needs wiring, so every connection id just marks the content as
        /// loaded.
        /// </summary>
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            this._contentLoaded = true;
        }
    }
}
