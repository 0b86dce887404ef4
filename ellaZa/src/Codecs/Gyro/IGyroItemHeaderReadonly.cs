/*
 * Read-only view of a gyro item header's flags, calibration text and maximum item data size.
 */
namespace ellaZa.Codecs.Gyro
{
    public interface IGyroItemHeaderReadonly
    {
        bool HasMagnitometer { get; }

        bool IsCalibrated { get; }

        int MaxItemDataSizeInBytes { get; }

        string CalibrationInformation { get; }
    }
}
