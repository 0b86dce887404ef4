/*
 * Settings panel for adjusting the camera field of view of a ProjectDocument, acting as a single
 * wizard step for a host that drives IObservableItem. Start switches the document to manual
 * field-of-view mode. The plus and minus buttons step CameraFov by 0.1 on that same document,
 * which is also the panel's DataContext. Its status members return constants, and its event
 * registration methods ignore their handlers, so this panel never raises a finished or state
 * change notice.
 */
using System;
using System.Windows;
using ixmeDex.NewProjectWizard;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for CameraFovWizard.xaml
    /// </summary>
    public sealed partial class CameraFovWizard : SettingsPanel, IObservableItem
    {
        /// <summary>
        /// Set only by the internal constructor; it stays null when the public constructor is used.
        /// </summary>
        private ProjectDocument _calibration_data;

        public CameraFovWizard()
        {
            InitializeComponent();
        }

        internal CameraFovWizard(ProjectDocument calibration_data)
            : this()
        {
            _calibration_data = calibration_data;
            // Makes the document the binding source for the panel's XAML.
            DataContext = calibration_data;
        }

        internal ProjectDocument CalibrationData
        {
            get { return _calibration_data; }
        }

        string IObservableItem.GetLabel2()
        {
            return ResourceStrings4.GetString(-194581426);
        }

        bool IObservableItem.IsActive()
        {
            // A host such as CustomFovWizard treats true as the last step, so its Next button
            // accepts and closes instead of advancing.
            return true;
        }

        void IObservableItem.AddStateChanged(EventHandler p_handler)
        {
        }

        void IObservableItem.RemoveStateChanged(EventHandler p_handler)
        {
        }

        void IObservableItem.Start()
        {
            CalibrationData.FovMode = FovMode.Manual;
        }

        IObservableItem IObservableItem.Duplicate()
        {
            return null;
        }

        bool IObservableItem.IsRunning()
        {
            return true;
        }

        void IObservableItem.AddFinished(EventHandler p_handler)
        {
        }

        void IObservableItem.RemoveFinished(EventHandler p_handler)
        {
        }

        void IObservableItem.Stop()
        {
        }

        /// <summary>
        /// plus_button_repeated the click.
        /// </summary>
        /// <param name="p_sender">The p_sender.</param>
        /// <param name="p_e">The p_e.</param>
        private void plus_button_repeated__Click(object p_sender, RoutedEventArgs p_e)
        {
            // Each click raises the value by 0.1, for example 60.0 becomes 60.1; no bounds are
            // applied here.
            CalibrationData.CameraFov = CalibrationData.CameraFov + 0.1;
        }

        /// <summary>
        /// minus_button_repeated the click.
        /// </summary>
        /// <param name="p_sender">The p_sender.</param>
        /// <param name="p_e">The p_e.</param>
        private void minus_button_repeated__Click(object p_sender, RoutedEventArgs p_e)
        {
            CalibrationData.CameraFov = CalibrationData.CameraFov - 0.1;
        }
    }
}
