/*
 * A window that also serves as its own camera session. It never reports busy, is always available,
 * and ignores start, stop and state-change handlers. GetSession creates one ExportSession from the
 * view model on its first call and returns that same instance after.
 */
using System;

namespace App.Ui {
    public sealed partial class ExportWindow : ComponentWindowBase, ICameraSession {
        private ICameraSession session;
        private ActorViewModel viewModel;

        /// <summary>
        /// The view model is stored before it becomes the DataContext, so GetSession can read it
        /// through GetViewModel.
        /// </summary>
        internal ExportWindow(ActorViewModel viewModel) : this() {
            this.SetViewModel(viewModel);
            this.DataContext = viewModel;
        }

        internal ActorViewModel GetViewModel() {
            return this.viewModel;
        }

        private void SetViewModel(ActorViewModel viewModel) {
            this.viewModel = viewModel;
        }

        string ICameraSession.GetTitle() {
            return LookupStrings.Get(-1053678693);
        }

        bool ICameraSession.IsBusy() {
            return false;
        }

        void ICameraSession.Start() {
        }

        ICameraSession ICameraSession.GetSession() {
            if (this.session == null) {
                this.session = new ExportSession(this.GetViewModel());
            }
            return this.session;
        }

        bool ICameraSession.IsAvailable() {
            return true;
        }

        /// <summary>
        /// Handlers are discarded, so subscribers never receive state-change notifications.
        /// </summary>
        void ICameraSession.AddStateChangedHandler(EventHandler handler) {
        }

        void ICameraSession.RemoveStateChangedHandler(EventHandler handler) {
        }

        void ICameraSession.Stop() {
        }
    }
}
