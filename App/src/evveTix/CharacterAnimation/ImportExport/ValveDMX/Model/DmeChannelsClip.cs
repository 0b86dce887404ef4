using SharpDX;

namespace evveTix.CharacterAnimation.ImportExport.ValveDMX.Model
{
    // Represents an animation clip as referenced by DmeAnimationList in our model
    class DmeChannelsClip : DmxElement
    {
        public DmeTimeFrame timeFrame;
        public string text;
        public Color color = Color.Black;
        public float displayScale = 1;
        public bool mute = false;
        public DmxElement[] trackGroups;
        public DmeChannel[] channels;
        public float frameRate;

        public DmeChannelsClip()
        {
        }
    }
}
