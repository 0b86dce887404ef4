/*
 * Builds a three-step weighted calibration task and keeps the session's board calibration
 * statistics in line with it. The statistics are cleared when the task is built. When handlers are
 * notified, they are recomputed from the project, or cleared again if the task was stopped. A
 * small frame source alongside it creates a new JPEG encoder, with its stored clear flag, on every
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using evveTix.Optics;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

internal sealed class FlagFactory : IFrameSource
{
    private readonly bool _clearFrameBuffer;

    public FlagFactory(bool clearFrameBuffer = true)
    {
        _clearFrameBuffer = clearFrameBuffer;
    }

    public IBitmapCodec GetFrameProvider()
    {
        return new JpegFrameEncoder(_clearFrameBuffer);
    }
}

internal sealed class CalibrationSetup : WeightedProgressTask
{
    public CalibrationSetup(MotionCaptureSession session, bool showProgress)
        : base(session, showProgress ? ResourceStrings4.GetString(-194639469) : string.Empty)
    {
        // Cleared before any step runs, so figures from an earlier run do not remain while this
        // run is under way.
        session.KinectBoardCalibrationStatistics = CalibrationSummary.Empty;
        AddStep(new CalibrationSolver2(session, false), 1d, true);
        AddStep(new CalibrationSolver2(session, true), 1d, true);
        AddStep(new PlaneDetectionStep(session), 1d, true);
    }

    protected override void NotifyHandlers()
    {
        base.NotifyHandlers();
        if (!isStopped)
        {
            host.KinectBoardCalibrationStatistics = CalibrationSummary.Compute(host.Project);
        }
        else
        {
            host.KinectBoardCalibrationStatistics = CalibrationSummary.Empty;
        }
    }
}
