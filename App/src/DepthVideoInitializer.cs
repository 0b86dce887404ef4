/*
 * Builds a sequence of plane-detection tasks for a depth-video scene. Once the sequence notifies
 * its handlers, it resets the scene's current camera and refreshes the animation editor on the
 * dispatcher. The constructor adds two tasks per camera, one with the flag false and one with it
 * true, for every camera or only for the camera given by sensorIndex.
 */
using System;
using System.Windows.Threading;
using evveTix.MotionCapture;

internal sealed class DepthVideoInitializer : SequenceNode
{
    private readonly MotionCaptureSession session;

    public DepthVideoInitializer(MotionCaptureSession session, int sensorIndex = -1)
    {
        this.session = session;
        if (!session.Scene.IsDepthVideo)
        {
            // A scene that is not depth video is rejected before any child is added.
            throw new InvalidOperationException(ResourceStrings4.GetString(-194639438));
        }
        if (session.Project.GetCameras().Count > 1 && session.Project.GetSubKind() == ProjectSubKind.Action)
        {
            // An action project with more than one camera gets no children, so the sequence has
            // nothing to run.
            return;
        }
        int first = 0;
        int last = session.Project.GetCameras().Count;
        if (sensorIndex != -1)
        {
            // Example: sensorIndex 2 sets first 2 and last 3, so the loop runs only for i = 2.
            first = sensorIndex;
            last = sensorIndex + 1;
        }
        for (int i = first; i < last; i++)
        {
            AddChild(new PlaneDetectionTask(session, i, false));
            AddChild(new PlaneDetectionTask(session, i, true));
        }
    }

    protected override void NotifyHandlers()
    {
        base.NotifyHandlers();
        // Queued at ApplicationIdle, so it runs after pending dispatcher work rather than inside
        // the notification itself.
        session.Dispatcher.BeginInvoke(new Action(() =>
        {
            session.Scene.SetCurrentCameraIndex(session.Project.currentMarkerIndex);
            if (session.AnimationEditor != null)
            {
                session.AnimationEditor.Refresh();
            }
        }), DispatcherPriority.ApplicationIdle);
    }
}
