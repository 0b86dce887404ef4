/*
 * Event payload carrying message text, its SourceKind origin and an error flag.
 */
using System;

public sealed class MessageEventArgs : EventArgs
{
    public MotionSettings.SourceKind Source;
    public string Text;
    public bool IsError;
}
