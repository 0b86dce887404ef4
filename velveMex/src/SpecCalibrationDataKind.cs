namespace velveMex
{
    /// <summary>
    /// Denotes the kind of specification calbration data.
    /// </summary>
    public enum SpecCalibrationDataKind
    {
        /// <summary>
        /// There is no specification data.
        /// </summary>
        None,

        /// <summary>
        /// The data for Azure Kinect was used for calibration.
        /// </summary>
        AzureKinect,
    }
}
