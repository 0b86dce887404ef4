using System;

/// <summary>
/// Applies stored view settings and state to a capture session.
/// </summary>
internal sealed class DataProcessor
{
    private readonly ViewSettingsSnapshot settingsSnapshot;

    private readonly ViewStateSnapshot stateSnapshot;

    /// <summary>
    /// Initializes a new instance of the <see cref="DataProcessor"/> class.
    /// </summary>
    /// <param name="session">Session to take the snapshots from.</param>
    /// <exception cref="ArgumentNullException"><paramref name="session"/> is <c>null</c>.</exception>
    public DataProcessor(MotionCaptureSession session)
    {
        // Both snapshots are taken at construction. Later changes to the session are not captured,
        // and the snapshots can be applied to a different session.
        if (session == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194611645));
        }
        settingsSnapshot = new ViewSettingsSnapshot(session);
        stateSnapshot = new ViewStateSnapshot(session);
    }

    /// <summary>
    /// Applies the snapshots to the session.
    /// </summary>
    /// <param name="session">Target session.</param>
    /// <exception cref="ArgumentNullException"><paramref name="session"/> is <c>null</c>.</exception>
    public void Process(MotionCaptureSession session)
    {
        if (session == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194611618));
        }
        // Settings are applied before the view state is restored.
        settingsSnapshot.ApplyTo(session);
        stateSnapshot.RestoreState(session);
    }
}
