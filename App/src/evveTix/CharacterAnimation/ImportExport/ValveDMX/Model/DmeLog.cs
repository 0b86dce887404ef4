namespace evveTix.CharacterAnimation.ImportExport.ValveDMX.Model
{
    /// <summary>
    /// Animation data of one channel; DmeQuaternionLog and DmeVector3Log hold its layers.
    /// </summary>
    abstract class DmeLog : DmxElement
    {
    }
}
