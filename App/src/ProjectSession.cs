/*
 * Runs per-frame calibration work as a chain of posted steps. Execute queues PrepareFrame, which
 * rebuilds each camera's depth correction tables and then queues DetectBlobs. DetectBlobs fills
 * any missing per-camera ellipse results on the current calibration frame and then queues
 * NotifyHandlers. Depth builders and blob finders are created once per camera, in matching index
 * order.
 */
using cytaRia;
using evveTix.Optics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

internal sealed class ProjectSession : DispatcherBase, IDisposable
{
    private readonly MotionCaptureSession captureSession;
    private readonly DepthLookupBuilder[] depthBuilders;
    private readonly BlobFinder[] blobFinders;

    public ProjectSession( MotionCaptureSession session )
    {
        captureSession = session;
        List<Camera> cl;
        // One builder per camera, in the project's camera order. The index i is also used to fetch
        // that camera's depth correction shifts.
        depthBuilders = new DepthLookupBuilder[ (cl=session.Project.GetCameras()).Count ];
        blobFinders = new BlobFinder[depthBuilders.Length];
        for( int i=0; i<depthBuilders.Length; i++ )
        {
            depthBuilders[i] = new DepthLookupBuilder( cl[i], session.Scene.GetDepthCorrectionShifts( i ) );
            blobFinders[i] = new BlobFinder( depthBuilders[i].GetIntrinsics() );
        }
    }

    public void Dispose()
    {
        DisposableHelper.SafeDispose( depthBuilders );
    }

    public override void Execute()
    {
        Post( PrepareFrame );
    }

    private void PrepareFrame()
    {
        UpdateDepthLookups();

        Post( DetectBlobs );
    }
    private void DetectBlobs()
    {
        var f = captureSession.Project.GetCalibrationFrames()[captureSession.CurrentFrame];
        // The per-camera result arrays are created lazily. Detection results that already exist on
        // the frame are kept, so revisiting a frame does no new detection work.
        if( f.DetectedBlobs == null )
            f.DetectedBlobs = new BlobFinder.BlobEllipse[blobFinders.Length][];
        if( f.DetectedBlobFlags == null )
            f.DetectedBlobFlags = new bool[blobFinders.Length][];
        // Cameras run concurrently, and each one writes only its own slot in both arrays.
        Parallel.For( 0, blobFinders.Length, delegate ( int cam )
        {
            if( f.DetectedBlobs[cam] == null )
            {
                BlobFinder.BlobEllipse[] hits = blobFinders[cam].FindEllipses();
                f.DetectedBlobs[cam] = hits;
                // One flag per detected ellipse, all starting false.
                f.DetectedBlobFlags[cam] = new bool[hits.Length];
            }
        } );

        Post( NotifyHandlers );
    }

    private void UpdateDepthLookups()
    {
        for( int c=0; c<depthBuilders.Length; c++ )
        {
            var f = captureSession.Scene.PrimaryForeground[c];
            var b = captureSession.Scene.PrimaryBackground[c];
            // The background must really be a Texture2D, or the cast throws an
            // InvalidCastException.
            depthBuilders[c].BuildCorrectionTables( f, (SharpDX.Toolkit.Graphics.Texture2D)b, captureSession.Scene.Content );
        }
    }
}
