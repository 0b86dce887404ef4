using cytaRia.Imaging;

internal sealed class ResultFactory
{
    public IBufferOperations Create(ellaZa.Format.TrackKind a)
    {
        switch (a)
        {
            // Any value other than the skeleton and video kinds falls through to NoOpPoseSink.
            case ellaZa.Format.TrackKind.Skeleton: return new SkeletonFooterRemapper();
            case ellaZa.Format.TrackKind.Color:
            case ellaZa.Format.TrackKind.Depth: return new IndexRemapper();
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
