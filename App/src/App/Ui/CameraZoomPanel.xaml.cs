/*
 * A window bound to an ActorViewModel, which is both its DataContext and the target of the zoom
 * buttons: each click moves CameraFov by 0.1. It also implements ICameraSession explicitly, always
 * reporting that settings exist and are dirty.
 */
using System;
using System.Windows;

namespace App.Ui
{
    public sealed partial class CameraZoomPanel : ComponentWindowBase, ICameraSession
    {
        private ActorViewModel mViewModel;

        /// <summary>
        /// Runs the parameterless constructor first, then keeps the view model for the click
        /// handlers and binds it for XAML bindings.
        /// </summary>
        internal CameraZoomPanel(ActorViewModel Value)
            : this()
        {
            SetViewModel(Value);
            DataContext = Value;
        }

        internal ActorViewModel GetViewModel()
        {
            return mViewModel;
        }

        private void SetViewModel(ActorViewModel value)
        {
            mViewModel = value;
        }

        #region ICameraSession members

        string ICameraSession.ApplicationId
        {
            get { return LookupStrings.fys(-1053679254); }
        }

        bool ICameraSession.HasSettings
        {
            get { return true; }
        }

        void ICameraSession.Save()
        {
        }

        ICameraSession ICameraSession.Clone()
        {
            return null;
        }

        bool ICameraSession.Dirty
        {
            get { return true; }
        }

        event EventHandler ICameraSession.SettingsSaved
        {
            add { }
            remove { }
        }

        void ICameraSession.Load()
        {
        }

        #endregion

        private void OnZoomInButtonClick(object sender, RoutedEventArgs e)
        {
            // Adds 0.1 with no bounds check here, so repeated clicks take 1.0 to 1.1, 1.2 and
            // upward.
            GetViewModel().CameraFov += 0.1;
        }

        private void OnZoomOutButtonClick(object sender, RoutedEventArgs e)
        {
            // Subtracts 0.1, also unclamped here, so the value can reach zero or go negative.
            GetViewModel().CameraFov -= 0.1;
        }
    }
}
