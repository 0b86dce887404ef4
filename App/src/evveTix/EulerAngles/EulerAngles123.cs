/*
 * Holds three rotation angles and a gimbal-lock flag, and hands every conversion, formatting and
 * alternate-solution step to one shared EulerOrder fixed to Xyz. Values are built from raw angles
 * or by splitting a quaternion through the static CreateFrom. The properties read and write the
 * single Angles field directly, in radians or degrees. The instance methods pass that field by
 * reference, so the order helpers change this struct's own copy in place.
 */
using SharpDX;

namespace evveTix.EulerAngles
{
    public struct EulerAngles123 : IOrientation
    {
        public Angles Angles;

        public EulerAngles123(float rx, float ry, float rz, bool gimbalLock = false)
        {
            this.Angles.RX = rx;
            this.Angles.RY = ry;
            this.Angles.RZ = rz;
            this.Angles.GimbalLock = gimbalLock;
        }

        public EulerAngles123(Quaternion q)
        {
            // Assigning the whole struct through out makes every field definitely assigned, which
            // a struct constructor requires; q is already a copy, so passing it by ref leaves the
            // caller's quaternion alone.
            CreateFrom(ref q, out this);
        }
        /// <summary>
        /// Static and shared, so every instance uses the same Xyz rules for conversion, flipping
        /// and formatting.
        /// </summary>
        private static readonly EulerOrder order = EulerOrder.Xyz;
        public void GetAngles(out Angles angles)
        {
            angles = this.Angles;
        }
        public float RX
        {
            get { return Angles.RX; }
            set { this.Angles.RX = value; }
        }
        public float RY
        {
            get { return Angles.RY; }
            set { this.Angles.RY = value; }
        }
        public float RZ
        {
            get { return Angles.RZ; }
            set { this.Angles.RZ = value; }
        }
        public float RXDegrees
        {
            get { return Angles.RXDegrees; }
            set { this.Angles.RXDegrees = value; }
        }
        public float RYDegrees
        {
            get { return Angles.RYDegrees; }
            set { this.Angles.RYDegrees = value; }
        }
        public float RZDegrees
        {
            get { return Angles.RZDegrees; }
            set { this.Angles.RZDegrees = value; }
        }


        public void Alternate()
        {
            // FlipAngles rewrites this.Angles in place, so calling this on a copy of the struct
            // leaves the original unchanged.
            order.FlipAngles(ref this.Angles);
        }

        /// <summary>
        /// Chooses the nearest angles of two which are alternate Euler angles of each other.
        /// </summary>
        public void CorrectToTheNearest(float rx, float ry, float rz)
        {
            // The reference is built with GimbalLock left at its default of false.
            Angles referenceAngles = new Angles() { RX = rx, RY = ry, RZ = rz };
            order.ChooseEquivalent(ref this.Angles, ref referenceAngles);
        }
        /// <summary>
        /// Chooses the nearest angles of two which are alternate Euler angles of each other.
        /// </summary>
        public void CorrectToTheNearest(ref EulerAngles123 referenceAngles)
        {
            order.ChooseEquivalent(ref this.Angles, ref referenceAngles.Angles);
        }

        /// <summary>
        /// Chooses the nearest angles of two which are alternate Euler angles of each other.
        /// </summary>
        public void CorrectToTheNearest(IOrientation referenceAngles)
        {
            Angles referenceAngles2;
            // Reading through the interface lets any IOrientation serve as the reference, not only
            // this struct type.
            referenceAngles.GetAngles(out referenceAngles2);
            order.ChooseEquivalent(ref this.Angles, ref referenceAngles2);
        }

        public Quaternion ToQuaternion()
        {
            Quaternion q;
            ToQuaternion(out q);
            return q;
        }
        public void ToQuaternion(out Quaternion q)
        {
            order.ToQuaternion(ref this.Angles, out q);
        }
        public override string ToString()
        {
            return order.FormatAngles(ref this.Angles);
        }

        public static EulerAngles123 CreateFrom(Quaternion q)
        {
            EulerAngles123 ea;
            CreateFrom(ref q, out ea);
            return ea;
        }
        public static void CreateFrom(ref Quaternion q, out EulerAngles123 ea)
        {
            // Angles is the only field, so filling it through out fully assigns ea.
            order.FromQuaternion(ref q, out ea.Angles);
        }
    }
}
