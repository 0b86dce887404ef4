/*
 * A settings panel that holds a ProjectDocument and uses it as its DataContext. It answers the
 * IObservableItem contract mostly with fixed values and empty members. Its one piece of real work
 * is handing out an ActorAppearancePage that is built on first request and then cached.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Markup;

namespace App.Views
{
    public sealed class ProjectView : SettingsPanel, IObservableItem, IComponentConnector
    {
        private ProjectDocument project;

        /// <summary>
        /// Built on the first Duplicate call and reused by every later call.
        /// </summary>
        private IObservableItem appearancePage;

        /// <summary>
        /// Guards InitializeComponent so the markup loads at most once per instance.
        /// </summary>
        private bool contentLoaded;

        string IObservableItem.GetLabel2()
        {
            return ResourceStrings4.GetString(-194587969);
        }

        /// <summary>
        /// IsActive is always false and IsRunning always true. The add/remove and Start/Stop
        /// members do nothing, so handlers passed to them are not stored.
        /// </summary>
        bool IObservableItem.IsActive()
        {
            return false;
        }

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
            // Returns the same page instance on every call rather than a new one. The page is
            // built from the project set at construction, so a view made with the parameterless
            // constructor builds it with a null project.
            if (this.appearancePage == null)
            {
                this.appearancePage = new ActorAppearancePage(this.GetProjectModel());
            }
            return this.appearancePage;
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

        internal ProjectDocument GetProjectModel()
        {
            return this.project;
        }

        private void SetProjectModel(ProjectDocument value)
        {
            this.project = value;
        }

        public ProjectView()
        {
            this.InitializeComponent();
        }

        internal ProjectView(ProjectDocument project) : this()
        {
            this.SetProjectModel(project);
            this.DataContext = project;
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-194587962), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            this.contentLoaded = true;
        }
    }
}
