using System;
using System.Collections.Generic;
using SharpDX;

/// <summary>
/// The session's undo history. Each entry is a BoneCursor, a snapshot of the session (the poses of
/// the recorded frames, scene, batch and view) that binding puts back. The pending cursor holds the
/// present state; when the session is found changed against it, it goes onto the undo list and a
/// new pending cursor is taken.
/// </summary>
internal sealed class SkeletonHistory
{
    private readonly List<BoneCursor> undoEntries = new List<BoneCursor>();

    private readonly List<BoneCursor> redoEntries = new List<BoneCursor>();

    private BoneCursor pending;

    private bool pendingHoldsMove;

    private bool hasChanges;

    private EventHandler statusChanged;

    public void AddStatusChangedHandler(EventHandler handler)
    {
        statusChanged += handler;
    }

    public bool HasChanges()
    {
        return hasChanges;
    }

    public bool CanUndo(MotionCaptureSession session)
    {
        Commit(session);
        return undoEntries.Count > 0;
    }

    public bool CanRedo(MotionCaptureSession session)
    {
        Commit(session);
        return redoEntries.Count > 0;
    }

    public bool Undo(MotionCaptureSession session)
    {
        Commit(session);
        return Step(session, undoEntries, redoEntries);
    }

    public bool Redo(MotionCaptureSession session)
    {
        Commit(session);
        return Step(session, redoEntries, undoEntries);
    }

    /// <summary>
    /// Drops every entry; the session's state at the next record is the new start. A pending cursor
    /// holding a scene move stays: the session records the move, then clears the older entries, and
    /// the move itself is to be undone.
    /// </summary>
    public void Clear(MotionCaptureSession session)
    {
        undoEntries.Clear();
        redoEntries.Clear();
        if (!pendingHoldsMove)
        {
            pending = null;
        }
        OnStatusChanged();
    }

    /// <summary>
    /// Drops every entry for a new project; the start is taken at the next record.
    /// </summary>
    public void Reset()
    {
        hasChanges = false;
        pendingHoldsMove = false;
        Clear(null);
    }

    /// <summary>
    /// The frame is about to change: earlier changes become an entry and the frame's poses are kept.
    /// </summary>
    public void RecordPoint(MotionCaptureSession session, int frame)
    {
        RecordChange(session, frame, frame);
    }

    public void RecordChange(MotionCaptureSession session, int beginFrame, int endFrame)
    {
        Commit(session);
        pending.SetKeyValue(session, beginFrame, endFrame);
    }

    /// <summary>
    /// The whole scene is about to move by the translation and rotation; undoing moves it back.
    /// </summary>
    public void ApplyTransform(MotionCaptureSession session, Vector3 translation, Quaternion rotation)
    {
        Commit(session);
        pending.SetTransform(translation, rotation);
        pendingHoldsMove = true;
    }

    public void RegisterSaved(MotionCaptureSession session)
    {
        Commit(session);
        hasChanges = false;
        OnStatusChanged();
    }

    private void Commit(MotionCaptureSession session)
    {
        // Without a project there is no state to take.
        if (session.Project == null)
        {
            return;
        }
        if (pending == null)
        {
            pending = BoneCursor.Create(session);
            return;
        }
        BoneCursor next = pending.Resolve(session);
        if (next == null)
        {
            return;
        }
        undoEntries.Add(pending);
        pending = next;
        pendingHoldsMove = false;
        redoEntries.Clear();
        hasChanges = true;
        OnStatusChanged();
    }

    /// <summary>
    /// Binds the last entry of one list and keeps the state it replaces on the other.
    /// </summary>
    private bool Step(MotionCaptureSession session, List<BoneCursor> from, List<BoneCursor> to)
    {
        if (from.Count == 0)
        {
            return false;
        }
        BoneCursor entry = from[from.Count - 1];
        from.RemoveAt(from.Count - 1);
        to.Add(entry.Descend(session));
        bool changed = entry.TryBind(session);
        pending = BoneCursor.Create(session);
        pendingHoldsMove = false;
        hasChanges = true;
        OnStatusChanged();
        return changed;
    }

    private void OnStatusChanged()
    {
        statusChanged?.Invoke(this, EventArgs.Empty);
    }
}
