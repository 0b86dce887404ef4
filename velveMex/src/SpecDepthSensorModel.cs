namespace velveMex
{
    /// <summary>
    /// Denotes the Specification depth sensor model type used for calibration.
    /// </summary>
    public enum SpecDepthSensorModel
    {
        /// <summary>
        /// Represents a depth sensor model other than the following.
        /// </summary>
        Other,

        /// <summary>
        /// Represents Kinect for V2.
        /// </summary>
        Kinect2,

        /// <summary>
        /// Represents Intel RealSense D400.
        /// </summary>
        RealSenseD400,

        /// <summary>
        /// Represents Microsoft Azure Kinect.
        /// </summary>
        AzureKinect,

        /// <summary>
        /// Represents Orbbec Femto.
        /// </summary>
        OrbbecFemto = AzureKinect,
    }
}
