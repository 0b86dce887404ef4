using SharpDX;

namespace evveTix.EulerAngles
{
    /// <summary>
    /// Rotation angles are stored in radians. The degree properties convert on each access.
    /// </summary>
    public struct Angles
    {
        /// <summary>
        /// Default struct with all angles at zero and GimbalLock false.
        /// </summary>
        public static Angles Zero { get { return new Angles(); } }
        public bool GimbalLock;
        public float RX, RY, RZ;
        
        public float RXDegrees 
        {
            get { return MathUtil.RadiansToDegrees(RX); }
            set { RX = MathUtil.DegreesToRadians(value); }
        }
        public float RYDegrees 
        {
            get { return MathUtil.RadiansToDegrees(RY); }
            set { RY = MathUtil.DegreesToRadians(value); }
        }
        public float RZDegrees 
        {
            get { return MathUtil.RadiansToDegrees(RZ); }
            set { RZ = MathUtil.DegreesToRadians(value); }
        }
    }
}
