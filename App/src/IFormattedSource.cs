internal interface IFormattedSource : IVideoConfig
{
    cytaRia.Imaging.BitmapFormat GetFormat();
}
