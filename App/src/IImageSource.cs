public interface IImageSource
{
    cytaRia.Imaging.BitmapFormat GetFormat();
    void SetBuffer(IFrameBuffer buffer);
    IImageFrame GetInfo();
    IFrameBuffer GetFrame();
}
