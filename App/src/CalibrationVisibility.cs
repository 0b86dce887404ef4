/*
 * Answers the calibration panel's visibility queries from the sensor flags and the sensor count
 * given at construction, so every property is fixed for the life of the instance.
 */
using System.Windows;

/// <summary>
/// Visibility settings used by the depth calibration panel.
/// </summary>
internal class CalibrationVisibility : ManipulatorPanelBase
{
    /// <summary>
    /// Number of sensors for current calibration session.
    /// </summary>
    private readonly int numOfSensors;

    /// <summary>
    /// Initializes a new instance of the <see cref="CalibrationVisibility"/> class.
    /// </summary>
    public CalibrationVisibility(bool sensorIsKinect, bool sensorIsKinectWrapper, bool sensorIsOrbbec, int _numOfSensors, bool allSensorsSupported)
        : base(sensorIsKinect, sensorIsKinectWrapper, sensorIsOrbbec, allSensorsSupported)
    {
        // Read only by DepthBoardCalibrationButtonVisibility.
        numOfSensors = _numOfSensors;
    }

    /// <inheritdoc/>
    public override bool HasDepthSensor
    {
        get
        {
            // Follows sensorIsKinect alone; the wrapper and Orbbec flags go to the base
            // constructor but are not read anywhere in this class.
            return sensorIsKinect;
        }
    }

    /// <inheritdoc/>
    public override Visibility ShowVideoThumbnailsVisibility
    {
        get
        {
            // Thumbnails appear only for Kinect sensors.
            if (sensorIsKinect)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
    }

    /// <inheritdoc/>
    public override Visibility ShowDepthFromAllSensorsVisibility
    {
        get
        {
            // Unconditionally visible, like the depth calibration tab below.
            return Visibility.Visible;
        }
    }

    /// <inheritdoc/>
    public override Visibility DepthCalibrationTabVisibility
    {
        get
        {
            return Visibility.Visible;
        }
    }

    /// <inheritdoc/>
    public override Visibility DepthBoardCalibrationButtonVisibility
    {
        get
        {
            // Needs exactly two sensors: a session with one or three sensors hides the board
            // button.
            if (numOfSensors == 2)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
    }

    /// <inheritdoc/>
    public override Visibility DepthMarkerCalibrationButtonVisibility
    {
        get
        {
            // Needs both flags: a Kinect with allSensorsSupported false still hides the marker
            // button.
            if (sensorIsKinect && allSensorsSupported)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
    }
}
