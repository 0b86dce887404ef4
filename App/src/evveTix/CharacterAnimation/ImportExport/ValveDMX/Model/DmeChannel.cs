namespace evveTix.CharacterAnimation.ImportExport.ValveDMX.Model
{
    /// <summary>
    /// Dictates how animation data should be interpreted. Must be supplied for any sort of animation data even if the values are all null. It appears when the FromX/ToX are  empty that indicates all of the data are null even if channel mode and playback are set to other values..
    /// </summary>
    class DmeChannel : DmxElement
    {
        public DmxElement fromElement;
        public string fromAttribute; // From UI this will be set to something like "position" or "orientation" depending on whether we're creating a position or orientation channel
        public int fromIndex;
        public DmxElement toElement;
        public string toAttribute;
        public int toIndex;

        /// <summary>
        /// Mode defaults to 1 on newly built channels.
        /// </summary>
        public int mode = 1;

        public DmeLog log;

        public DmeChannel()
        {
        }
    }
}
