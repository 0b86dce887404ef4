public interface IImageFrame : IFrameBuffer
{
    cytaRia.Imaging.BitmapInfo GetInfo();
}
