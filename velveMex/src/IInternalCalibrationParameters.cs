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
            set;
        }

        double DepthCameraVerticalFieldOfViewInDegrees
        {
            get;
            set;
        }

        double ColorCameraHorizontalFieldOfViewInDegrees
        {
            get;
            set;
        }

        double ColorCameraVerticalFieldOfViewInDegrees
        {
            get;
            set;
        }

        /// <summary>
        /// The optical-center shifts carry no unit in their names, unlike the angles and the
        /// distance.
        /// </summary>
        double ColorCameraHorizontalShiftOfOpticalCenter
        {
            get;
            set;
        }

        double ColorCameraVerticalShiftOfOpticalCenter
        {
            get;
            set;
        }

        double ColorCameraRotationAroundZInDegrees
        {
            get;
            set;
        }

        /// <summary>
        /// This distance is in meters, but the mappers take depth in millimeters, so the units must
        /// be converted.
        /// </summary>
        double DistanceBetweenCamerasInMeters
        {
            get;
            set;
        }
    }
}
