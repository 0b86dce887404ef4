using cytaRia.Imaging;

namespace ellaZa.Player
{
    /// <summary>
    /// Image buffer owned by an image producer, sized for one tightly packed bitmap of the given
    /// size and format.
    /// </summary>
    internal class ProducedImage : LockableBuffer, IProducedImage
    {
        public ProducedImage(int width, int height, BitmapFormat format)
            : base(width * height * format.BytesPerPixel())
        {
            Info = new BitmapInfo { Width = width, Height = height, Format = format };
        }

        public BitmapInfo Info { get; private set; }
    }
}
