/*
 * Pairs a FrameCache with a DataProcessor for one MotionCaptureSession and passes calls through to
 * them. Create builds both from a session. Resolve always builds a fresh processor and returns a
 * new cursor only when the cache can be reconciled. Descend shares the current processor with the
 * new cursor. TryBind applies the cache to a session and runs the processor only when that
 * succeeds.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using SharpDX.Direct3D9;
using SharpDX.Direct3D11;
using evveTix;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.ImportExport;
using evveTix.CharacterAnimation.ImportExport.ValveDMX;
using evveTix.Optics;

internal sealed class BoneCursor {
    private readonly FrameCache frameCache;
    /// <summary>
    /// Not readonly because Resolve replaces it in place when reconciliation yields no cache.
    /// </summary>
    private DataProcessor processor;

    private BoneCursor(FrameCache cache, DataProcessor dataProcessor) {
        frameCache = cache;
        processor = dataProcessor;
    }

    /// <summary>
    /// A cursor over the session's present state.
    /// </summary>
    public static BoneCursor Create(MotionCaptureSession session) {
        return new BoneCursor(new FrameCache(session), new DataProcessor(session));
    }

    public BoneCursor Resolve(MotionCaptureSession session) {
        DataProcessor newProcessor = new DataProcessor(session);
        FrameCache cache = frameCache.Reconcile(session);
        // When Reconcile returns null, this cursor keeps its old cache but switches to the new
        // processor, and the caller gets null instead of a cursor.
        if (cache == null) {
            processor = newProcessor;
            return null;
        }

        return new BoneCursor(cache, newProcessor);
    }

    public void SetKeyValue(MotionCaptureSession session, int first, int last) {
        frameCache.EnsureFrameRange(session, first, last);
    }

    public void SetTransform(SharpDX.Vector3 position, SharpDX.Quaternion rotation) {
        frameCache.SetRootTransform(position, rotation);
    }

    public bool TryBind(MotionCaptureSession session) {
        if (!frameCache.ApplyTo(session)) {
            return false;
        }

        // Runs only after ApplyTo reports success, so a failed bind leaves the session
        // unprocessed.
        processor.Process(session);
        return true;
    }

    public BoneCursor Descend(MotionCaptureSession session) {
        // The child gets a cache cloned for the session but the same processor instance as this
        // cursor, so both work on that processor's state.
        return new BoneCursor(frameCache.CloneFor(session), processor);
    }
}
