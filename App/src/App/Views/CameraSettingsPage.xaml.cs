/*
 * Hosted settings page that wraps an ActorEditorModel, keeping it both in a private field and as
 * the DataContext so bindings and the IHostedContent members act on one object. The explicit
 * members mostly return fixed answers: a StringTable title, true for both flags, null for the
 * follow-on content, and empty handler methods.
 */
#pragma warning disable 1591

namespace App.Views {
    
    public sealed partial class CameraSettingsPage : ContentBase, IHostedContent {
        
        private ActorEditorModel settings;
        
        public CameraSettingsPage()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Stores the model before binding it, so GetSettings and the bindings see the same
        /// instance; the public constructor leaves both unset.
        /// </summary>
        internal CameraSettingsPage(ActorEditorModel settings) : 
                this()
        {
            SetSettings(settings);
            this.DataContext = settings;
        }
        
        internal ActorEditorModel GetSettings()
        {
            return this.settings;
        }
        
        private void SetSettings(ActorEditorModel value)
        {
            settings = value;
        }
        
        string IHostedContent.__n015354fe97a18c83360a298f() {
            return StringTable.pxg(1110998943);
        }
        
        bool IHostedContent.__n97cc54bf7b46dbf5db2e9f65() {
            return true;
        }

        void IHostedContent.__n9ab7ed1f5b14561b502bacc2(System.EventHandler value) {
        }

        void IHostedContent.__nc6c49f9c547b4bce343ad5c4(System.EventHandler value) {
        }
        
        /// <summary>
        /// Sets the shared model's FovMode to PsEyeWide; this needs a model from the internal
        /// constructor, since GetSettings otherwise returns null.
        /// </summary>
        void IHostedContent.__nbe09f361c25be0913bff77eb() {
            GetSettings().FovMode = dorvoVio.NewProjectWizard.FovMode.PsEyeWide;
        }
        
        IHostedContent IHostedContent.__ne4d4508e6812d7a2d632d141() {
            return null;
        }
        
        bool IHostedContent.__n2b81e47eba8416533a741b20() {
            return true;
        }

        void IHostedContent.__n3c12ee12bd11846a5b658019(System.EventHandler value) {
        }

        void IHostedContent.__n4bdb2824e88b2317527df9c3(System.EventHandler value) {
        }
        
        void IHostedContent.__n48fe55c6d2832e839afaff60() {
        }
    }
}

#pragma warning restore 1591
