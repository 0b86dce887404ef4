using SharpDX;

namespace evveTix.CharacterAnimation.ImportExport.ValveDMX.Model
{
    /// <summary>
    /// Animation on a position channel (not to be confused with a DmeChannelsClip which is the clip for an entire animation with many channels)
    /// </summary>
    class DmeVector3Log : DmeLog
    {
        public DmeVector3LogLayer[] layers;

        public DmxElement curveinfo;
        public bool usedefaultvalue = false; // false since we're trying to keep these values to only the set keyframes
        public Vector3 defaultvalue = Vector3.Zero;

        public DmeVector3Log () : base()
        {
        }
    }
}
