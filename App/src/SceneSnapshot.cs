using evveTix.MotionCapture;
using System;
using System.Collections.Generic;
using System.Linq;
using Camera = evveTix.Optics.Camera;

/// <summary>
/// Captures the editable state of a scene so a later Update can tell whether anything changed.
/// Equality compares every captured part in order.
/// </summary>
internal sealed class SceneSnapshot : IEquatable<SceneSnapshot>
{
    readonly IList<CameraState> _cameraStates;
    readonly IList<GyroSensorState> _gyroSensorStates;
    readonly LightSnapshot _lightSnapshot;
    readonly IList<ActorAppearanceState> _actorAppearanceStates;
    readonly TimelineClipState _regionOfInterest;
    readonly PoseTrackBase _takes;
    readonly PoseTrack[] _rightHandTracks;
    readonly PoseTrack[] _leftHandTracks;

    public SceneSnapshot(
        MotionCaptureSession session)
    {
        _cameraStates = new List<CameraState>();
        _gyroSensorStates = new List<GyroSensorState>();
        _actorAppearanceStates = new List<ActorAppearanceState>();

        // The argument check comes after the three lists are allocated, so a null session throws
        // before any state is read.
        if (session == null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194611541));

        // A missing scene or camera list leaves the camera list empty rather than failing.
        if (session.Scene != null && session.Scene.Cameras != null)
            foreach (Camera camera in session.Scene.Cameras)
            {
                _cameraStates.Add(new CameraState(camera));
            }

        if (session.Scene != null && session.Scene.GyroSensors != null)
            foreach (GyroSensor sensor in session.Scene.GyroSensors)
            {
                _gyroSensorStates.Add(new GyroSensorState(sensor));
            }

        // The light snapshot is built even when the scene is null, in which case it is given a
        // null light.
        _lightSnapshot = new LightSnapshot(session.Scene?.Light);

        if (session.Scene != null)
        {
            var visualizer = session.Scene.CharacterArrayVisualizer;

            if (visualizer != null)
                for (int i = 0; i < visualizer.Count; i++)
                {
                    _actorAppearanceStates.Add(new ActorAppearanceState(visualizer[i].ActorProperties));
                }
        }

        // Region of interest is captured through a null-conditional, so a missing project still
        // yields a state object.
        _regionOfInterest = new TimelineClipState(session.Project?.RegionOfInterest);
        _takes = new PoseTrackBase(session.Takes);
        // Unlike the captures above, this dereferences Project directly, and the index into
        // CharacterMocaps assumes one mocap per header in the same order.
        _rightHandTracks = session.Project.GetCharacters().Select((header, index) => new PoseTrack(header.RHandTrack, session.CharacterMocaps[index].GetCharacter().RHand, header.Frames)).ToArray();
        _leftHandTracks = session.Project.GetCharacters().Select((header, index) => new PoseTrack(header.LHandTrack, session.CharacterMocaps[index].GetCharacter().LHand, header.Frames)).ToArray();
    }

    /// <summary>
    /// Pushes the captured state back onto the session and returns true if any part differed.
    /// </summary>
    public bool Update(
        MotionCaptureSession session)
    {
        if (session == null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194611546));

        bool changed = false;

        // Cameras are matched by position, so they are applied only when the counts agree; after
        // adding or removing a camera, none are applied.
        if (session.Scene != null
            && session.Scene.Cameras != null && session.Scene.Cameras.Count == _cameraStates.Count)
        {
            for (int i = 0; i < _cameraStates.Count; i++)
            {
                if (_cameraStates[i].Apply(session.Scene.Cameras[i]))
                    changed = true;
            }

            // The scene is notified only when a camera actually changed. Because changed starts
            // false, no earlier section can trigger this.
            if (changed)
                session.Scene.NotifyStateChanged();
        }

        if (session.Scene != null
            && session.Scene.GyroSensors != null && session.Scene.GyroSensors.Count == _gyroSensorStates.Count)
        {
            int index = 0;

            // Sensors are paired with states by enumeration order, which is why the counts must be
            // equal first.
            foreach (GyroSensor sensor in session.Scene.GyroSensors)
            {
                changed |= _gyroSensorStates[index++].TryApplyHeader(sensor);
            }
        }

        // The light is applied only when a scene exists, and a change is flagged to the scene
        // before returning.
        if (session.Scene != null && _lightSnapshot.ApplyTo(session.Scene.Light))
        {
            session.Scene.NotifyPending();
            changed = true;
        }

        if (session.Scene != null)
        {
            var visualizer = session.Scene.CharacterArrayVisualizer;

            if (visualizer != null)
                for (int i = 0; i < Math.Min(visualizer.Count, _actorAppearanceStates.Count); i++)
                {
                    if (_actorAppearanceStates[i].ApplyAppearance(visualizer[i].ActorProperties))
                        changed = true;
                }
        }

        if (session.Project != null && _regionOfInterest.ApplyTo(session.Project.RegionOfInterest))
            changed = true;

        if (_takes.ApplyTo(session.Takes))
            changed = true;

        // Hand tracks are applied to the characters that both the snapshot and the project have;
        // a character added after the snapshot keeps its tracks.
        for (var index = 0; index < Math.Min(session.CharacterCount, _rightHandTracks.Length); index++)
            if (_rightHandTracks[index].ApplyTo(session.Project.GetCharacters()[index].RHandTrack))
                changed = true;

        for (var index = 0; index < Math.Min(session.CharacterCount, _leftHandTracks.Length); index++)
            if (_leftHandTracks[index].ApplyTo(session.Project.GetCharacters()[index].LHandTrack))
                changed = true;

        return changed;
    }


    /// <summary>
    /// Compares each captured part in a fixed order and returns at the first difference.
    /// </summary>
    public bool Equals(
        SceneSnapshot other)
    {
        if (other == null)
            return false;

        if (!other._cameraStates.SequenceEqual(_cameraStates))
            return false;

        if (!other._gyroSensorStates.SequenceEqual(_gyroSensorStates))
            return false;

        if (other._lightSnapshot != _lightSnapshot)
            return false;

        if (!other._actorAppearanceStates.SequenceEqual(_actorAppearanceStates))
            return false;

        if (other._regionOfInterest != _regionOfInterest)
            return false;

        if (other._takes != _takes)
            return false;

        if (!other._rightHandTracks.SequenceEqual(_rightHandTracks))
            return false;

        if (!other._leftHandTracks.SequenceEqual(_leftHandTracks))
            return false;

        return true;
    }

    public override bool Equals(
        object obj)
    {
        return Equals(obj as SceneSnapshot);
    }

    /// <summary>
    /// XOR of the part hashes keeps this consistent with Equals, though swapping two equal-hash
    /// items does not change the result.
    /// </summary>
    public override int GetHashCode()
    {
        int hash = _lightSnapshot.GetHashCode()
            ^ _regionOfInterest.GetHashCode()
            ^ _takes.GetHashCode();

        foreach (var item in _cameraStates)
            hash ^= item.GetHashCode();

        foreach (var item in _gyroSensorStates)
            hash ^= item.GetHashCode();

        foreach (var item in _actorAppearanceStates)
            hash ^= item.GetHashCode();

        foreach (var item in _rightHandTracks)
            hash ^= item.GetHashCode();

        foreach (var item in _leftHandTracks)
            hash ^= item.GetHashCode();

        return hash;
    }

    public static bool operator ==(
        SceneSnapshot a,
        SceneSnapshot b)
    {
        // Casting to object avoids recursing into this operator during the null check.
        if (a as object == null)
            return b as object == null;

        return a.Equals(b);
    }

    public static bool operator !=(
        SceneSnapshot a,
        SceneSnapshot b)
    {
        return !(a == b);
    }
}
