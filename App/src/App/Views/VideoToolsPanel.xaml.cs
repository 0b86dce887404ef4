/*
 * A panel whose DataContext is expected to be a MotionCaptureSession forwards its button clicks to
 * that session. Body-part buttons go through ApplyPose, which skips the call while no video is
 * open or processing runs and shows an error dialog for ApplicationException. UpdateVisibility
 * must be called after DataContext is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace App.Views
{
	public sealed partial class VideoToolsPanel : UserControl
    {
        public VideoToolsPanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// call this method after setting the DataContext to determine whether the video slider will be shown/hidden
		/// based on whether there is a video for depth scene
		/// </summary>
		public void UpdateVisibility()
		{
            // && binds tighter than ||, so the panel is collapsed only for a depth-video scene
            // whose project returns a null camera list; in every other case it is shown.
            this.Visibility = this.GetSession().Scene.IsDepthVideo &&
                this.GetSession().Project.GetCameraList() != null ||
        !this.GetSession().Scene.IsDepthVideo ? Visibility.Visible : Visibility
            .Collapsed;
        }

        private MotionCaptureSession GetSession()
        {
            // A direct cast, so a DataContext of another type throws InvalidCastException, while a
            // null DataContext yields null.
            MotionCaptureSession session = (MotionCaptureSession)this
                    .DataContext;

            return session;
        }

        private void OnHeadClick(
        object sender, RoutedEventArgs e)
        {
            this.ApplyPose(
                sender, e, MotionCaptureSession.BodyPart.Head);
        }

        private void OnFeetClick(
        object sender, RoutedEventArgs e)
        {
            this.ApplyPose(
                sender, e, MotionCaptureSession.BodyPart.Feet);
        }

        private void OnBodyClick(
        object sender, RoutedEventArgs e)
        {
            this.ApplyPose(
                sender, e, MotionCaptureSession.BodyPart.Body);
        }

        private void OnHandsClick(
        object sender, RoutedEventArgs e)
        {
            this.ApplyPose(
                sender, e, MotionCaptureSession.BodyPart.Hands);
        }

        private void OnReprocessAllClick(
        object sender, RoutedEventArgs e)
        {
            this.GetSession().ReprocessAll();
        }

        private void OnReprocessRegionClick(
        object sender, RoutedEventArgs e)
        {
            this.GetSession().ReprocessRegionOfInterest();
        }

        private void ApplyPose(
            object sender, RoutedEventArgs e,
            MotionCaptureSession.BodyPart
            part)
        {
            // Clicks are ignored while there is no session, while the session is processing, or
            // while no video is open.
            if (this.GetSession() == null || this.GetSession().IsProcessing
                || !this.GetSession().IsVideoOpen)
            {
                return;
            }

            try
            {
                this.GetSession().TryApplyPose(
                    part);
            }
            catch (ApplicationException ex)
            {
                Window window;
                string message;
                window = Window.GetWindow(this);
                message = ex.Message;
                global::MessageDialog.ShowError(
                    window, ResourceStrings4.GetString(-194589540),
                                              message);
            }
        }
    }
}
