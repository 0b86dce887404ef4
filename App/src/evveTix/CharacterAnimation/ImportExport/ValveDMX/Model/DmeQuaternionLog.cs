using SharpDX;

namespace evveTix.CharacterAnimation.ImportExport.ValveDMX.Model
{
    /// <summary>
    /// Animation on a rotation channel (not to be confused with a DmeChannelsClip which is the clip for an entire animation with many channels)
    /// </summary>
    class DmeQuaternionLog : DmeLog
    {
        public DmeQuaternionLogLayer[] layers;

        public DmxElement curveinfo;
        public bool usedefaultvalue = false;
        public Quaternion defaultvalue = Quaternion.Identity;

        public DmeQuaternionLog () : base()
        {
        }
    }
}
