/*
 * Base render job that stores its provider, settings and completion callback through inherited
 * setters.
 */
using System;

public abstract class RenderJobBase : ModifierBase
{
    public RenderJobBase(IDoubleArrayProvider provider, DisposableBase settings, Action completed)
    {
        SetRoot(provider);
        SetTimeline(settings);
        SetCompleted(completed);
    }
}
