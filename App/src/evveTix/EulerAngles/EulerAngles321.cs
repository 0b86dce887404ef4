/*
 * Holds three rotation angles in an Angles value and converts them to and from an XNA Quaternion
 * through one shared static EulerConverter. That converter is built with the variable order Three,
 * Two, One and a fixed set of coefficients. Instances are created either from three radian angles
 * or from a quaternion. Each conversion has a value-returning form that calls a ref/out form,
 * which then hands the Angles field to the converter.
 */
using App.Dialogs;
using Microsoft.Xna.Framework;
using Quaternion = Microsoft.Xna.Framework.Quaternion;

namespace evveTix.EulerAngles
{
    /// <summary>
    /// Holds rotation angles:
    ///   - RY(ψ): around OY
    ///   - RZ(φ): around OZ
    ///   - RX(θ): around OX
    /// </summary>
    public struct EulerAngles321
    {
        // Convenient shortcut.
        private static readonly EulerConverter converter = new EulerConverter(
            EquationVariable.Three,
            EquationVariable.Two,
            EquationVariable.One,
            new EulerConverter.Coefficients()
            {
                A = -21,
                B = 11,
                c1 = 31,
                c2 = -32,
                c3 = 33,
                c4 = 23,
                c5 = 22
            });

        public Angles Angles;
        /// <summary>
        /// Arguments come in z, y, x order, but each is stored by axis name.
        /// </summary>
        public EulerAngles321(float rz, float ry, float rx)
        {
            this.Angles.RX = rx;
            this.Angles.RY = ry;
            this.Angles.RZ = rz;
        }

        /// <summary>
        /// Passing this as out lets CreateFrom assign the whole struct, as a constructor requires.
        /// </summary>
        public EulerAngles321(Quaternion q)
            => CreateFrom(ref q, out this);


        // Convenience properties for radians (since angles struct already contains them).
        public float RX { get => Angles.RX; set => Angles.RX = value; }
        public float RY { get => Angles.RY; set => Angles.RY = value; }
        public float RZ { get => Angles.RZ; set => Angles.RZ = value; }

        // Convenience properties for degrees.
        public float RXDegrees { get => Angles.RXDegrees; set => Angles.RXDegrees = value; }
        /// <summary>
        /// Degree accessors read and write through Angles, so they always agree with the radian
        /// properties.
        /// </summary>
        public float RYDegrees { get => Angles.RYDegrees; set => Angles.RYDegrees = value; }
        public float RZDegrees { get => Angles.RZDegrees; set => Angles.RZDegrees = value; }

        public Quaternion ToQuaternion()
        {
            ToQuaternion(out var q);
            return q;
        }
        /// <summary>
        /// Angles is passed by ref, so the converter reads this instance's field directly.
        /// </summary>
        public void ToQuaternion(out Quaternion q)
            => converter.ToQuaternion(ref Angles, out q);
        /// <summary>
        /// Formatting is also delegated to the shared converter.
        /// </summary>
        public override string ToString()
            => converter.ToString(ref Angles);

        /// <summary>
        /// The local copy of q exists so it can be passed by ref.
        /// </summary>
        public static EulerAngles321 CreateFrom(Quaternion q)
        {
            CreateFrom(ref q, out var ea);
            return ea;
        }
        /// <summary>
        /// Writing Angles fully assigns ea, since it is the struct's only instance field.
        /// </summary>
        public static void CreateFrom(ref Quaternion q, out EulerAngles321 ea)
            => converter.FromQuaternion(ref q, out ea.Angles);
    }
}
