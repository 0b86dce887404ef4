/*
 * DMX layer of quaternion keys, with arrays of times, curve types and values.
 */
namespace evveTix.CharacterAnimation.ImportExport.ValveDMX.Model;

internal partial class DmeQuaternionLogLayer : DmxElement
{
    public System.TimeSpan[] times;
    public int[] curvetypes;
    public SharpDX.Quaternion[] values;
}
