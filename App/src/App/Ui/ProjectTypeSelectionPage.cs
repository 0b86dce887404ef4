/*
 * One step of a camera-session wizard where the user picks an action or a calibration project;
 * clicks on the two images write ProjectSubKind on the shared ActorViewModel. Through
 * ICameraSession it supplies its caption and reports that it can always proceed. It also builds
 * the following step from the chosen kind and lod.HasDepth. The event-related interface members
 * are empty, so handlers passed to them are ignored.
 */
namespace App.Ui {
    using System;
    using System.Windows.Input;
    using System.Windows.Markup;

    public sealed partial class ProjectTypeSelectionPage : ComponentWindowBase, ICameraSession, IComponentConnector {
        ICameraSession nextStep;
        ActorViewModel viewModel;

        /// <summary>
        /// The same view model backs both GetViewModel and data binding.
        /// </summary>
        internal ProjectTypeSelectionPage(ActorViewModel parent) : this() {
            this.SetViewModel(parent);
            this.DataContext = parent;
        }

        internal ActorViewModel GetViewModel() {
            return this.viewModel;
        }

        void SetViewModel(ActorViewModel value) {
            this.viewModel = value;
        }

        string ICameraSession.__ndce7f54ad49b93eb540254ca() {
            return LookupStrings.fys(-1053676369);
        }

        /// <summary>
        /// True exactly when UpdateNextStep yields no following step: a calibration project with
        /// lod.HasDepth set.
        /// </summary>
        bool ICameraSession.__n2053503b69385043281742ce() {
            if (this.GetViewModel().lod.HasDepth)
                return this.GetViewModel().ProjectSubKind == evveTix.MotionCapture.ProjectSubKind.Calibration;

            return false;
        }

        void ICameraSession.__nc12a7fd138a37fb82bc26827() {
        }

        ICameraSession ICameraSession.__nb55fb8bdf5a19bc3ac1e37ee() {
            this.UpdateNextStep();
            return this.nextStep;
        }

        bool ICameraSession.__n6786925c3ea0fb4544870277() {
            return true;
        }

        void ICameraSession.__nee2a4a445c09561574999465(EventHandler a) {
        }

        void ICameraSession.__n7e3ced205b814951d942de5b(EventHandler a) {
        }

        void ICameraSession.__na74117a769b82995b96f9342() {
        }

        void OnActionImageClick(object sender, MouseButtonEventArgs e) {
            this.GetViewModel().ProjectSubKind = evveTix.MotionCapture.ProjectSubKind.Action;
        }

        void OnCalibrationImageClick(object sender, MouseButtonEventArgs e) {
            this.GetViewModel().ProjectSubKind = evveTix.MotionCapture.ProjectSubKind.Calibration;
        }

        /// <summary>
        /// Chooses the next step: calibration with depth gives null, calibration without depth
        /// gives a CameraZoomPanel, and any other kind gives a CameraSetupWindow. An existing
        /// instance of the right type is kept, so repeated calls reuse it instead of rebuilding it;
        /// switching kind replaces it.
        /// </summary>
        void UpdateNextStep() {
            if (this.GetViewModel().ProjectSubKind == evveTix.MotionCapture.ProjectSubKind.Calibration) {
                if (this.GetViewModel().lod.HasDepth) {
                    this.nextStep = null;
                    return;
                }

                if (!(this.nextStep is CameraZoomPanel))
                    this.nextStep = new CameraZoomPanel(this.GetViewModel());
            } else if (!(this.nextStep is CameraSetupWindow))
                this.nextStep = new CameraSetupWindow(this.GetViewModel());
        }
    }
}
