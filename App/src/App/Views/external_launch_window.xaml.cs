/*
 * Hosts a WPF settings panel whose XAML is loaded from a component resource and whose bindings
 * resolve against a ProjectDocument given to the internal constructor. The same document is kept
 * in a private field for GetViewModel. Its IObservableItem side is inert: subscriptions to
 * state-changed and finished events are dropped, Start and Stop do nothing, and IsActive reports
 * false while IsRunning reports true.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Markup;

namespace App.Views
{
    public sealed class ProjectSettingsPanel : SettingsPanel, IObservableItem, IComponentConnector
    {
        private ProjectDocument viewModel;

        public ProjectSettingsPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML is loaded before the document
        /// becomes the DataContext that its bindings read from.
        /// </summary>
        internal ProjectSettingsPanel(ProjectDocument document)
            : this()
        {
            SetViewModel(document);
            this.DataContext = document;
        }

        internal ProjectDocument GetViewModel()
        {
            return viewModel;
        }

        private void SetViewModel(ProjectDocument document)
        {
            viewModel = document;
        }

        string IObservableItem.GetLabel2()
        {
            return ResourceStrings4.GetString(-194580888);
        }

        bool IObservableItem.IsActive()
        {
            return false;
        }

        /// <summary>
        /// The handler is discarded, as in the other Add and Remove methods, so subscribers here
        /// are never notified.
        /// </summary>
        void IObservableItem.AddStateChanged(EventHandler handler)
        {
        }

        void IObservableItem.RemoveStateChanged(EventHandler handler)
        {
        }

        void IObservableItem.Start()
        {
        }
        IObservableItem IObservableItem.Duplicate()
        {
            CreateDuplicate();
            return duplicate;
        }

        bool IObservableItem.IsRunning()
        {
            return true;
        }

        void IObservableItem.AddFinished(EventHandler handler)
        {
        }

        void IObservableItem.RemoveFinished(EventHandler handler)
        {
        }

        void IObservableItem.Stop()
        {
        }

        private void CreateDuplicate()
        {
            object[] array = new object[1];
            array[0] = this;
            ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "`4!+`Yd(LU", array);
        }

        #region XAML
        /// <summary>
        /// The contentLoaded flag turns every call after the first into a no-op, so the component
        /// loads once even if the method is invoked again.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded) return;
            contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-194580867), UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        private IObservableItem duplicate;
        private bool contentLoaded;

        [EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Sets the same flag as InitializeComponent without wiring any named elements.
            this.contentLoaded = true;
        }
        #endregion
    }
}
