/*
 * Describes one multi-sensor device by its camera array; the constructor creates a one-element
 * array, so MainCamera, which reads and writes element zero, works at once.
 */
using evveTix.Optics;

namespace evveTix.MotionCapture.Persistence
{
    public class MultiSensorDeviceHeader
    {
        public Camera MainCamera
        {
            get
            {
                return Cameras[0];
            }
            set
            {
                Cameras[0] = value;
            }
        }

        public Camera[] Cameras;

        public MultiSensorDeviceHeader()
        {
            Cameras = new Camera[1]
                {
                    new Camera()
                };
        }
    }

    
}
