namespace zensaNix.VideoPanel
{
    using System.Windows;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// A video source shown in one channel slot of the video panel; property changes are announced
    /// for binding.
    /// </summary>
    public interface IVideoPanelChannel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// name on top of the channel, e.g. "Colorcam 2", "Depthcam 1"
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// to rotate channel picture at 90, 180 or 270 degrees
        /// </summary>
        int RotationDegrees { get; set; }

        /// <summary>
        /// Creates the element that displays this channel's picture.
        /// </summary>
        UIElement CreateImageElement();

        /// <summary>
        /// Width divided by height that the panel tries to give this channel.
        /// </summary>
        double PreferredAspectRatio { get; }

        /// <summary>
        /// Whether channel can make a screenshot of the displayed image
        /// </summary>
        bool CanMakeScreenshots { get; }

        /// <summary>
        /// Return a screenshot of the current image, or null on failure
        /// </summary>
        BitmapSource MakeScreenshot();
    }
}
