/*
 * A hosted content page built around an ActorEditorModel, which it also uses as its DataContext.
 * Its IHostedContent members mostly return constants or do nothing, and the handler-taking ones
 * ignore the handler passed in. One member creates an ActorAppearancePage from the same model on
 * first request and returns that cached instance afterwards.
 */
using System;

namespace App.Views {
    public sealed partial class MultiTrackingSession : ContentBase, IHostedContent {
        private IHostedContent appearancePage;
        private ActorEditorModel model;

        /// <summary>
        /// This constructor leaves the model null, so a later appearance page would be built with
        /// null.
        /// </summary>
        public MultiTrackingSession() {
            InitializeComponent();
        }

        internal MultiTrackingSession(ActorEditorModel model) : this() {
            SetModel(model);
            DataContext = model;
        }

        internal ActorEditorModel GetModel() {
            return model;
        }

        private void SetModel(ActorEditorModel value) {
            model = value;
        }

        string IHostedContent.__n015354fe97a18c83360a298f() {
            return StringTable.pxg(1110998372);
        }

        bool IHostedContent.__n97cc54bf7b46dbf5db2e9f65() {
            return false;
        }

        /// <summary>
        /// The handler is ignored, so subscribing through this member has no effect.
        /// </summary>
        void IHostedContent.__n9ab7ed1f5b14561b502bacc2(EventHandler handler) {
        }

        void IHostedContent.__nc6c49f9c547b4bce343ad5c4(EventHandler handler) {
        }

        void IHostedContent.__nbe09f361c25be0913bff77eb() {
        }

        /// <summary>
        /// The page is created on the first call and the same instance is returned on every later
        /// call.
        /// </summary>
        IHostedContent IHostedContent.__ne4d4508e6812d7a2d632d141() {
            if (appearancePage == null) {
                appearancePage = new ActorAppearancePage(GetModel());
            }
            return appearancePage;
        }

        bool IHostedContent.__n2b81e47eba8416533a741b20() {
            return true;
        }

        void IHostedContent.__n3c12ee12bd11846a5b658019(EventHandler handler) {
        }

        void IHostedContent.__n4bdb2824e88b2317527df9c3(EventHandler handler) {
        }

        void IHostedContent.__n48fe55c6d2832e839afaff60() {
        }
    }
}
