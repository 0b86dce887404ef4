/*
 * DMX element that holds its animations as an array of channel clips.
 */
namespace evveTix.CharacterAnimation.ImportExport.ValveDMX.Model;

internal partial class DmeAnimationList : DmxElement
{
    public DmeChannelsClip[] animations;
}
