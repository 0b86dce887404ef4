using System.IO;

/// <summary>
/// Thrown by CalibrationSerialization when stored calibration or capture data does not match the
/// layout its reader expects; an IOException, so frame readers report it as a read failure.
/// </summary>
internal sealed class CalibrationFormatException : IOException
{
    public CalibrationFormatException()
        : base("Invalid calibration data format")
    {
    }
}
