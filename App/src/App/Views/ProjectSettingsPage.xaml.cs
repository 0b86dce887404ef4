/*
 * A settings panel bound to one ProjectDocument that presents itself through the IObservableItem
 * interface. The constructor subscribes to the document's PropertyChanged and re-raises only
 * "ProjectState" changes as this page's stateChanged event, which callers join through
 * AddStateChanged and RemoveStateChanged. IsActive is worked out from the document's sub-kind and
 * camera layout, and the two image click handlers switch that sub-kind between Action and
 * Calibration. Duplicate lazily builds a second page over the same document and caches it. Start,
 * Stop and the finished hooks do nothing, and IsRunning always reports true.
 */
namespace App.Views
{
    using cytaRia;
    using evveTix.MotionCapture;
    using System;
    using System.ComponentModel;
    using System.Windows.Input;

    public sealed partial class ProjectSettingsPage : SettingsPanel, IObservableItem
    {
        event EventHandler stateChanged;

        ProjectDocument project;

        IObservableItem duplicate;

        public ProjectSettingsPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The project is stored before subscribing because GetProject reads it; the subscription
        /// means the document holds a reference to this page.
        /// </summary>
        internal ProjectSettingsPage(ProjectDocument project):this()
        {
            this.SetProject(project);
            this.DataContext = project;
            this.GetProject().PropertyChanged+=OnProjectPropertyChanged;
        }

       void OnProjectPropertyChanged(Object o, PropertyChangedEventArgs e)
        {
            // Other property names are ignored, so only a ProjectState change reaches stateChanged
            // listeners.
            if (e.PropertyName == "ProjectState")
            {
                DelegateHelper.RaiseEvent(this, this.stateChanged);
            }
        }

        internal ProjectDocument GetProject()
        {
            return this.project;
        }

        void SetProject(ProjectDocument project)
        {
            this.project = project;
        }

        string IObservableItem.GetLabel2()
        {
            return "dioClipShow";
        }

        /// <summary>
        /// With depth, only the Calibration sub-kind matters; without depth the Webcam flag must
        /// also be set and the PsEye flag clear, so Calibration with Webcam|PsEye is inactive.
        /// </summary>
        bool IObservableItem.IsActive()
        {
            ProjectDocument project = this.GetProject();
            if (project.videoLayout.HasDepth)
            {
                return project.ProjectSubKind == ProjectSubKind.Calibration;
            }
            return project.ProjectSubKind == ProjectSubKind.Calibration
                && (project.videoLayout.CameraModelsCombination & CameraModelFlags.Webcam) == CameraModelFlags.Webcam
                && (project.videoLayout.CameraModelsCombination & CameraModelFlags.PsEye) != CameraModelFlags.PsEye;
        }

        void IObservableItem.Start()
        {
        }

        /// <summary>
        /// Every call after the first returns the same cached page rather than a fresh one.
        /// </summary>
        IObservableItem IObservableItem.Duplicate()
        {
            this.CreateDuplicate();
            return this.duplicate;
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

        public void AddStateChanged(EventHandler handler)
        {
            this.stateChanged += handler;
        }

        public void RemoveStateChanged(EventHandler handler)
        {
            this.stateChanged -= handler;
        }

        void IObservableItem.Stop()
        {
        }

        void OnActionImageMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.GetProject().ProjectSubKind = ProjectSubKind.Action;
        }

        void OnCalibrationImageMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.GetProject().ProjectSubKind = ProjectSubKind.Calibration;
        }

        void CreateDuplicate()
        {
            if (this.duplicate == null)
            {
                // The copy shares this page's ProjectDocument, so edits through either page affect
                // both and both forward its state changes.
                this.duplicate = new ProjectSettingsPage(this.GetProject());
            }
        }
    }
}
