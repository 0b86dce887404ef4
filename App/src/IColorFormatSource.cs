internal interface IColorFormatSource : IVideoConfig
{
    PixelFormat3 GetColorFormat();
}
