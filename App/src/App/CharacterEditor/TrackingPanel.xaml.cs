/*
 * Drives the motion capture controls for the EditorDocument in DataContext. UpdateControlStates
 * enables the record and stop buttons only when a video is open and not processing. It also shows
 * the trajectories checkbox for scenes with two or more cameras or a depth video. Capture and stop
 * clicks are ignored while processing and report errors in a dialog. The two link clicks raise
 * AdvancedSettingsRequested or StopRequested for the host, and the jitter removal link edits a
 * copy of the current mocap animation's options.
 */
namespace App.CharacterEditor
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using cytaRia;

    /// <summary>
    /// Interaction logic for TrackingPanel.xaml
    /// </summary>
    public sealed partial class TrackingPanel
    {
        /// <summary>
        /// Raised with this panel as sender by the advanced settings and stop link handlers, which
        /// do nothing else.
        /// </summary>
        public event EventHandler AdvancedSettingsRequested;
        public event EventHandler StopRequested;

        public TrackingPanel()
        {
            InitializeComponent();
        }

        public void UpdateControlStates()
        {
            Button recordButton = startRecordButton;
            Button stopButton = stopRecordButton;

            // A null model, a closed video or ongoing processing each disable both buttons; an
            // open video that is still processing leaves them disabled.
            Boolean isVideoOpen = CurrentModel != null && CurrentModel.IsVideoOpen && CurrentModel.IsProcessing == false;

            stopButton.IsEnabled = isVideoOpen;
            recordButton.IsEnabled = isVideoOpen;

            // Two or more cameras or a depth video shows the checkbox; each check tests for a null
            // model first, and with no model the checkbox ends collapsed.
            if (CurrentModel != null && CurrentModel.Scene.Cameras.Count >= 2)
            {
                trajectoriesCheckBox.Visibility = Visibility.Visible;
                return;
            }

            if (CurrentModel != null && CurrentModel.Scene.IsDepthVideo == true)
            {
                trajectoriesCheckBox.Visibility = Visibility.Visible;
                return;
            }
            
            trajectoriesCheckBox.Visibility = Visibility.Collapsed;
        }
 
        private EditorDocument CurrentModel
        {
            get { return (EditorDocument)DataContext; }
        }

        private void CaptureClick(Object sender, RoutedEventArgs e)
        {
            // Clicks during processing are dropped without a message.
            if (CurrentModel.IsProcessing)
            {
                return;
            }

            try
            {
                // Exceptions thrown by this call are shown through DialogHelper.ShowError with the
                // message of ex.UnwrapOne() instead of propagating.
                CurrentModel.StartMotionCapturingAsync();
            }
            catch (Exception ex)
            {
                DialogHelper.ShowError(Window.GetWindow(this), StringTable.dmm(-271432831), ex.UnwrapOne().Message);
            }
        }

        /// <summary>
        /// Stops motion capturing
        /// </summary>
        private void StopClick(Object sender, RoutedEventArgs e)
        {
            if (CurrentModel.IsProcessing)
            {
                return;
            }

            try
            {
                CurrentModel.StopMotionCapturingAsync();
            }
            catch (Exception ex)
            {
                DialogHelper.ShowError(Window.GetWindow(this), StringTable.dmm(-271432831), ex.UnwrapOne().Message);
            }
        }

        /// <summary>
        /// Opens JitterRemoval dialog.
        /// </summary>
        private void OnJitterRemovalLinkClick(Object sender, RoutedEventArgs e)
        {
            JitterRemovalDialog jitterRemovalDialog = new JitterRemovalDialog();
            // The dialog gets a clone, so cancelling leaves the animation's options untouched; on
            // OK a clone of the dialog's result replaces them.
            jitterRemovalDialog.SetOptions(CurrentModel.Project.GetCurrentMocapAnimation().JitterRemovalOptions.Clone());
            jitterRemovalDialog.Owner = Window.GetWindow(this);

            if (jitterRemovalDialog.ShowDialog() == true)
            {
                CurrentModel.Project.GetCurrentMocapAnimation().JitterRemovalOptions = jitterRemovalDialog.GetOptions().Clone();
            }
        }

        private void OnAdvubcedSettingsLinkClick(Object sender, RoutedEventArgs e)
        {
            DelegateHelper.RaiseEvent(this, AdvancedSettingsRequested);
        }

        private void OnStopLinkClick(Object sender, RoutedEventArgs e)
        {
            DelegateHelper.RaiseEvent(this, StopRequested);
        }

        private void TrajectoryFilterPasses_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // Runs when a bound value is pushed to the document; the scene is rebuilt every time,
            // but timeline listeners are notified only when TrajectoryFilterPasses is above zero.
            CurrentModel.UpdateScene();

            if (CurrentModel.TrajectoryFilterPasses > 0)
            {
                CurrentModel.RaiseTimelinePropertiesChanged();
            }
        }

        private void SetAllDefaultsClick(object sender, RoutedEventArgs e)
        {

        }
    }
}
