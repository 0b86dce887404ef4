using ellaZa.Background;

namespace ellaZa.Player
{
    /// <summary>
    /// Shows or hides the background of a decoded frame in place: an item stored with the
    /// background subtracted gets it restored unless HideBackground is set, and a whole item gets
    /// it subtracted while HideBackground is set. Without subtractor or restorer frames stay as
    /// they are.
    /// </summary>
    public class BackgroundVisualizer
    {
        private readonly bool isBackgroundSubtracted;
        private readonly IBackgroundSubtractor subtractor;
        private readonly IBackgroundRestorer restorer;

        public BackgroundVisualizer(bool isBackgroundSubtracted, IBackgroundSubtractor subtractor, IBackgroundRestorer restorer)
        {
            this.isBackgroundSubtracted = isBackgroundSubtracted;
            this.subtractor = subtractor;
            this.restorer = restorer;
        }

        public bool HideBackground { get; set; }

        public void ProcessBackground(byte[] frameData)
        {
            if (isBackgroundSubtracted)
            {
                if (!HideBackground && restorer != null)
                    restorer.Restore(frameData, frameData);
            }
            else if (HideBackground && subtractor != null)
            {
                subtractor.Subtract(frameData, frameData.Length, frameData);
            }
        }
    }
}
