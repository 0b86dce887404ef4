/*
 * Keeps a thread-safe registry of live components, keyed by name, for finding components that were
 * never disposed. While tracking is on, TrackComponent gives each component a unique name, records
 * it with a short caller trace, counts it and subscribes to its Disposing event.
 * Component_Disposing later removes the entry and lowers the count. Both public tracking methods
 * are marked Conditional("DEBUG"), so calls to them disappear from callers built without DEBUG.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using SharpDX;

/// <summary>
/// Tracks components that have not been disposed yet
/// </summary>
internal sealed class ComponentLeakTracker
{
    /// <summary>
    /// Number of tracked components not yet disposed, changed only through Interlocked.
    /// </summary>
    private int counter;

    /// <summary>
    /// Shared, increasing suffix for generated names; Interlocked keeps the suffixes distinct
    /// across threads.
    /// </summary>
    private int index;

    /// <summary>
    /// Volatile so that a change made on one thread is seen by others. It gates only new
    /// registrations, because disposal handling runs either way.
    /// </summary>
    private volatile bool fixTrackingDebug;

    private readonly ConcurrentDictionary<string, string> components = new ConcurrentDictionary<string, string>();

    public ComponentLeakTracker()
    {
    }

    /// <summary>
    /// Returns true if component tracking is enabled
    /// </summary>
    /// <returns></returns>
    public bool IsTracking()
    {
        return fixTrackingDebug;
    }

    /// <summary>
    /// Enables or disables component tracking
    /// </summary>
    /// <param name="value">The value</param>
    public void SetTracking(bool value)
    {
        fixTrackingDebug = value;
    }

    private void Component_Disposing(object sender, EventArgs e)
    {
        Component obj = (Component)sender;
        obj.Disposing -= new EventHandler<EventArgs>(Component_Disposing);
        // Removal uses the name the component has when it is disposed, so renaming a tracked
        // component leaves its entry and the count in place. The count drops only when an entry is
        // actually removed.
        if (components.TryRemove(obj.Name, out _))
        {
            Interlocked.Decrement(ref counter);
        }
    }

    /// <summary>
    /// Registers the component for tracking, naming it uniquely (for debugging)
    /// </summary>
    /// <param name="component">The component to track</param>
    /// <param name="name">The name to record</param>
    [Conditional("DEBUG")]
    public void TrackComponent(Component component, string name)
    {
        if (!fixTrackingDebug || component == null)
        {
            return;
        }
        Interlocked.Increment(ref counter);
        if (string.IsNullOrEmpty(component.Name))
        {
            int value = Interlocked.Increment(ref index);
            component.Name = component.GetType().Name + ResourceStrings4.GetString(-194552189) + value.ToString(ResourceStrings4.GetString(-194601834), CultureInfo.InvariantCulture);
        }
        string text = string.Empty;
        StackFrame[] frames = new StackTrace().GetFrames();
        // Frames 0 and 1 are this method and its direct caller, so up to four frames beyond those
        // are recorded.
        for (int i = 2; i < frames.Length && i < 6; i++)
        {
            System.Reflection.MethodBase method = frames[i].GetMethod();
            text = text + ResourceStrings4.GetString(-194560905) + method.DeclaringType.Name + ResourceStrings4.GetString(-194572420) + method.Name;
        }
        string value2 = ResourceStrings4.GetString(-194601809) + name + ResourceStrings4.GetString(-194601797) + text;
        // When the name is already taken, another suffix is appended and the add is retried until
        // it succeeds, so an existing entry is never overwritten.
        while (!components.TryAdd(component.Name, value2))
        {
            int value3 = Interlocked.Increment(ref index);
            component.Name = component.Name + ResourceStrings4.GetString(-194601782) + value3.ToString(ResourceStrings4.GetString(-194601834), CultureInfo.InvariantCulture);
        }
        component.Disposing += new EventHandler<EventArgs>(Component_Disposing);
    }

    /// <summary>
    /// Enumerates the tracked components in key order (for debugging)
    /// </summary>
    [Conditional("DEBUG")]
    public void DumpTrackedComponents()
    {
        if (!fixTrackingDebug)
        {
            return;
        }
        // ToArray takes a snapshot, so concurrent adds or removes do not disturb the ordering.
        foreach (KeyValuePair<string, string> item in (from x in components.ToArray()
                                                       orderby x.Key
                                                       select x))
        {
            _ = item;
        }
    }
}
