using System;

namespace ellaZa.Codecs.Gyro
{
    /// <summary>
    /// Represents raw data sent by gyro attached to zalleLix Recorder.
    /// </summary>
    public struct GyroRawDataItem
    {
        /// <summary>
        /// Relative time from the beginning (record start time).
        /// </summary>
        public TimeSpan TimeStamp;
        /// <summary>
        /// Copying the struct shares this array rather than its contents.
        /// </summary>
        public byte[] RawDataPackage;
    }
}
