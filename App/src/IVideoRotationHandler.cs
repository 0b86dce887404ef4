/*
 * A Command receiving an IPoseHolder together with a VideoRotation value.
 */
using velveMex;

internal interface IVideoRotationHandler : Command
{
    void HandleVideoRotation(IPoseHolder source, VideoRotation colorVideoRotation);
}
