using cytaRia.Imaging;

internal sealed class ResultFactory
{
    public crd Create(BackgroundLayer2 a)
    {
        switch (a)
        {
            // Any value other than Buffered or Remapped falls through to NoOpPoseSink.
            case BackgroundLayer2.Buffered: return new amc();
            case BackgroundLayer2.Remapped: return new IndexRemapper();
            default: return new NoOpPoseSink();
        }
    }
}

internal sealed class BitmapSourceFactory : IFormatConverter
{
    public IBitmapConverter GetConverter(BitmapFormat a)
    {
        // A new decoder is created on every call. The format is passed through to it and not
        // checked here.
        return new JpegPixelDecoder(a);
    }
}
