/*
 * Position tracker with a nullable Angle timestamp, a Vector3 position, and add and remove pairs
 * for state-changed and lost handlers.
 */
using System;
using SharpDX;

public interface IPositionTracker
{
    Angle? GetTimestamp();
    void SetTimestamp(Angle? value);
    void AddStateChangedHandler(EventHandler handler);
    void RemoveStateChangedHandler(EventHandler handler);
    Vector3 GetPosition();
    void AddLostHandler(EventHandler handler);
    void RemoveLostHandler(EventHandler handler);
}
