// Stand-in for the K4AdotNet depth-sensor library (not served by the registry): sensor enumerations.
namespace K4AdotNet.Sensor
{
    public enum CalibrationGeometry
    {
        Depth = 0,
        Color = 1,
    }

    public enum ImageFormat
    {
        ColorBgra32 = 3,
        Depth16 = 4,
    }

    // Field types of the calibration's binary layout, which the program marshals whole; no member is read.
    public enum DepthMode
    {
    }

    public enum ColorResolution
    {
    }

    public enum CalibrationModel
    {
    }
}
