/*
 * Exports a frame range to an AVI file by stepping playback one frame at a time, rendering each
 * frame and handing its pixels to an AviFrameWriter. The constructor fixes the frame range, the
 * cropped capture area and the writer. Run is called per frame: it poses the characters, renders,
 * copies the pixels, presents, and writes the frame. A viewport resize or a write error shows an
 * error, stops the job and calls OnStarted, which disposes the capture and the writer, deletes the
 * file if the job is still paused, redraws the scene and sets the finished event.
 */
using cytaRia;
using evveTix.Video;
using System;
using System.Linq;
using System.Text;
using System.Threading;

internal sealed class AviExportJob : PlaybackStage
{
    private readonly AviFrameWriter Writer;
    private readonly byte[] RenderedBytes;
    /// <summary>
    /// Reads back the cropped viewport after each render; RenderedBytes is sized from it, and the
    /// same array is reused for every frame.
    /// </summary>
    private readonly FrameCapture FrameBuffer;
    /// <summary>
    /// Viewport size when the job was built; the writer's frame size depends on it, so Run ends the
    /// export if the viewport later differs.
    /// </summary>
    private readonly int width, height;
    private readonly int _BeginFrame, _EndFrame;
    private string _VideoPathname;
    private Action<int> progressCallback;
    /// <summary>
    /// Reset in OnStart and set at the end of OnStarted, so waiters are released once cleanup has
    /// finished.
    /// </summary>
    private readonly ManualResetEvent finished = new ManualResetEvent(false);

    public AviExportJob(MotionCaptureSession p, string videoPathname, evveTix.CharacterAnimation.TimelineClip clip, AviEncodingSettings videoSettings, Action<int> _progressCallback = null)
        : base(p, false)
    {
        _VideoPathname = videoPathname;
        // Without a clip the project's region of interest sets the range. Both ends are inclusive.
        if (clip == null)
        {
            _BeginFrame = p.Project.RegionOfInterest.BeginFrame;
            _EndFrame = p.Project.RegionOfInterest.EndFrame;
        }
        else
        {
            _BeginFrame = clip.BeginFrame;
            _EndFrame = clip.EndFrame;
        }

        width = (int)p.Scene.DefaultViewport.Width;
        height = (int)p.Scene.DefaultViewport.Height;

        var originalViewport = p.GraphicsDevice.Presenter.DefaultViewport;
        var croppedViewport = CropToMultipleOf16((SharpDX.Rectangle)originalViewport.Bounds);
        FrameBuffer = new FrameCapture(p.GraphicsDevice, croppedViewport);

        RenderedBytes = new byte[FrameBuffer.GetBufferSize()];
        // The frame rate is the inverse of TimePerFrame, so 1/30 s gives 30 fps. The frame count
        // is inclusive, so frames 10..19 give 10. BeginFrame and EndFrame are safe to read here
        // because their fields are already assigned.
        Writer = new AviFrameWriter(videoPathname, FrameBuffer.Bounds().Width, FrameBuffer.Bounds().Height, 1.0 / p.TimePerFrame.TotalSeconds, EndFrame - BeginFrame + 1, videoSettings);
        progressCallback = _progressCallback;
    }

    public override int BeginFrame { get { return _BeginFrame; }  }
    public override int EndFrame { get { return _EndFrame; }  }

    /// <summary>
    /// Keeps the largest size that is a multiple of 16 and centres it. For a width of 1000, the
    /// remainder is 8, so x = 4 and the width is 992. For a height of 563, the remainder is 3, so y
    /// = 1 and the height is 560.
    /// </summary>
    private static SharpDX.Rectangle CropToMultipleOf16(SharpDX.Rectangle r)
    {
        int newWidth = r.Width % 16;
        int newHeight = r.Height % 16;
        return new SharpDX.Rectangle(newWidth / 2, newHeight / 2, r.Width - newWidth, r.Height - newHeight);
    }

    protected override void OnStart()
    {
        ResetTimers();
        finished.Reset();
    }

    protected override void Run()
    {
        UpdateProgress();
        // Reports the number of frames done relative to the start, so frame 15 with a start of 10
        // reports 5.
        if (progressCallback != null)
            progressCallback(currentFrame - BeginFrame);

        // Gives each character the pose from KeyPose1 of its current frame data before anything is
        // rendered.
        for (int i = 0; i < context.CharacterCount; i++)
        {
            context.CharacterMocaps[i].GetCharacter().CurrentPose =
                context.CharacterMocaps[i].CurrentFrameData().KeyPose1.Clone();
        }

        // Rendering and writing happen only while not paused. AdvanceFrame runs either way.
        if (!IsPaused())
        {
            if (width != (int)context.Scene.DefaultViewport.Width ||
                height != (int)context.Scene.DefaultViewport.Height)
            {
                context.Dispatcher.BeginInvoke(() =>
                    MessageDialog.ShowError(ResourceStrings4.GetString(-194614244), ResourceStrings4.GetString(-194614225)));
                Stop();
                OnStarted();
                return;
            }

            // The pixels are copied after rendering and before Present.
            context.Scene.RenderFrame();
            FrameBuffer.CopyToPixels(RenderedBytes);
            context.Scene.Present();

            try
            {
                // Each frame after the first waits for the writer's previous frame before the next
                // one is written.
                if (currentFrame != BeginFrame)
                    Writer.WaitForPendingWrite();

                Writer.WriteFrame(RenderedBytes);
            }
            catch (Exception e)
            {
                context.Dispatcher.BeginInvoke(() =>
                    MessageDialog.ShowError(ResourceStrings4.GetString(-194614244),
                        ResourceStrings4.GetString(-194614176) + e.GetMessageStack()));
                Stop();
                OnStarted();
                return;
            }
        }

        AdvanceFrame();
    }

    protected override void OnStarted()
    {
        // Cleanup errors are only logged, so base.OnStarted, the redraw and finished.Set still
        // run.
        try
        {
            FrameBuffer.Dispose();
            Writer.Dispose();
            if (IsPaused() && System.IO.File.Exists(_VideoPathname))
                System.IO.File.Delete(_VideoPathname);
        }
        catch (Exception e)
        {
            TempLogger.Log(ResourceStrings4.GetString(-194614130) + e.ToString());
        }

        base.OnStarted();
        context.Scene.DrawAndPresent();
        finished.Set();
    }

    protected override int GetItemCount()
    {
        // Counts the true entries in processedFrames, and reports 0 once the job has stopped.
        return hasStopped ? 0 : processedFrames.Count(c => c);
    }
}
