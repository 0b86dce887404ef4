/*
 * Enumerates YUV sampling layouts; Yuy2 and Yuyv are aliases equal to Yuv422, value 1.
 */
namespace ellaZa.Codecs.ImageLike.Color.Yuv
{
    public enum YuvSampling
    {
        Unknown = 0,
        Yuv422 = 1,

        Yuy2 = Yuv422,
        Yuyv = Yuv422,

        I420 = 2
    }
}
