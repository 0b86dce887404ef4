namespace velveMex
{
    /// <summary>
    /// Interface for the internal parameters (pramaters other than ones
    /// acquired from external parameters) to be used to map between a depth
    /// position and a color position, and the depth-to-color mapping table.
    /// </summary>
    public interface IInternalCalibrationParameters
    {
        /// <summary>
        /// The fields of view are in degrees, while the distance between the cameras is in meters.
        /// </summary>
        double DepthCameraHorizontalFieldOfViewInDegrees
        {
            get;
        }

        double DepthCameraVerticalFieldOfViewInDegrees
        {
            get;
        }

        double ColorCameraHorizontalFieldOfViewInDegrees
        {
            get;
        }

        double ColorCameraVerticalFieldOfViewInDegrees
        {
            get;
        }

        /// <summary>
        /// The optical-center shifts carry no unit in their names, unlike the angles and the
        /// distance.
        /// </summary>
        double ColorCameraHorizontalShiftOfOpticalCenter
        {
            get;
        }

        double ColorCameraVerticalShiftOfOpticalCenter
        {
            get;
        }

        double ColorCameraRotationAroundZInDegrees
        {
            get;
        }

        /// <summary>
        /// This distance is in meters, but the mappers take depth in millimeters, so the units must
        /// be converted.
        /// </summary>
        double DistanceBetweenCamerasInMeters
        {
            get;
        }
    }
}
