/*
 * DMX layer of Vector3 keys, with arrays of times, curve types and values.
 */
namespace evveTix.CharacterAnimation.ImportExport.ValveDMX.Model;

internal partial class DmeVector3LogLayer : DmxElement
{
    public System.TimeSpan[] times;
    public int[] curvetypes;
    public SharpDX.Vector3[] values;
}
