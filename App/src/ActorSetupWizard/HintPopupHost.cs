/*
 * Hosts a popup that shuts when the scene's selected mesh changes. While the popup is open, it
 * listens to PropertyChanged on the Scene of the ActorModel taken from DataContext, and it moves
 * focus to focusPanel. Closing the popup removes that listener, and a close command also shuts it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace ActorSetupWizard
{
    public sealed partial class HintPopupHost : System.Windows.Controls.UserControl
    {
        public HintPopupHost()
        {
            this.InitializeComponent();
            INameScope scope = System.Windows.NameScope.GetNameScope(this);
            // Sharing the control's name scope lets names inside the popup's content resolve in
            // the same scope as the rest of the control.
            System.Windows.NameScope.SetNameScope(this.popup, scope);
            this.popup.Opened += new System.EventHandler(this.OnPopupOpened);
            this.popup.Closed += new System.EventHandler(this.OnPopupClosed);
        }

        private void OnPopupOpened(object sender, System.EventArgs e)
        {
            ActorModel model = this.DataContext as ActorModel;
            if (model != null)
            {
                model.Scene.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnScenePropertyChanged);
            }
            this.focusPanel.Focus();
        }

        private void OnPopupClosed(object sender, System.EventArgs e)
        {
            ActorModel model = this.DataContext as ActorModel;
            if (model != null)
            {
                // A newly created delegate still removes the earlier one, because delegates
                // compare equal by target and method.
                model.Scene.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.OnScenePropertyChanged);
            }
        }

        private void OnScenePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedMesh")
            {
                this.popup.IsOpen = false;
            }
        }

        private void OnCloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.popup.IsOpen = false;
        }
    }
}
