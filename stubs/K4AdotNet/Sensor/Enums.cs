// Stand-in for the K4AdotNet depth-sensor library (not served by the registry): sensor enumerations.
namespace K4AdotNet.Sensor
{
    public enum CalibrationGeometry
    {
        Depth = 0,
        Color = 1,
        Gyro = 2,
        Accel = 3,
    }

    public enum ImageFormat
    {
        ColorMjpg = 0,
        ColorNV12 = 1,
        ColorYUY2 = 2,
        ColorBgra32 = 3,
        Depth16 = 4,
        IR16 = 5,
        Custom8 = 6,
        Custom16 = 7,
        Custom = 8,
    }

    public enum DepthMode
    {
        Off = 0,
        NarrowView2x2Binned = 1,
        NarrowViewUnbinned = 2,
        WideView2x2Binned = 3,
        WideViewUnbinned = 4,
        PassiveIR = 5,
    }

    public enum ColorResolution
    {
        Off = 0,
        R720p = 1,
        R1080p = 2,
        R1440p = 3,
        R1536p = 4,
        R2160p = 5,
        R3072p = 6,
    }

    public enum CalibrationModel
    {
        Unknown = 0,
        Theta = 1,
        Polynomial3K = 2,
        Rational6KT = 3,
        BrownConrady = 4,
    }
}
