/*
 * Event data carrying one ScriptEvent, fixed at construction and returned by Target.
 */
using System;

sealed class TargetEventArgs : EventArgs
{
    private readonly ScriptEvent target;

    public TargetEventArgs(ScriptEvent target)
    {
        this.target = target;
    }

    public ScriptEvent Target()
    {
        return this.target;
    }
}
