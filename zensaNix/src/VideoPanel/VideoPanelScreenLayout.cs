namespace zensaNix.VideoPanel
{
    using System.Reflection;

    /// <summary>
    /// Screen layout used by GUI
    /// </summary>
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = false)]
    public enum VideoPanelScreenLayout
    {
        /// <summary>
        /// No channels shown.
        /// </summary>
        None,

        /// <summary>
        /// All space given to Channel-0
        /// </summary>
        SingleChannel,

        /// <summary>
        /// Channel-1 shown inside Channel-0
        /// </summary>
        PictureInPicture,

        /// <summary>
        /// Channel-0 and channel-1 next to each other
        /// </summary>
        SideBySide
    }
}
