/// <summary>
/// Single accessor returning the IBitmapCodec that supplies frames.
/// </summary>
internal interface IFrameSource
{
    IBitmapCodec GetFrameProvider();
}
