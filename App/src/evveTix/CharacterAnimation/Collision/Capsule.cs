using System;
using System.Linq;
using SharpDX;

namespace evveTix.CharacterAnimation.Collision
{
    /// <summary>
    /// Represents a capsule collision primitive. Capsule is defined by two end points and a radius.
    /// </summary>
    public struct Capsule
    {
        #region Constants and Static Variables
        private static Vector3 AxisY = Vector3.UnitY;

        /// <summary>
        /// Gets or sets the origin of capsule.
        /// </summary>
        /// <value>The origin.</value>
        public Vector3 Origin
        {
            get => P0;
            set
            {
                // Moving the origin shifts both end points by the same offset, so direction,
                // height and radius are kept.
                var offset = value - P0;
                P0 += offset;
                P1 += offset;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the direction of capsule.
        /// </summary>
        /// <value>The direction of capsule.</value>
        public Vector3 Direction => P1 - P0;

        /// <summary>
        /// Gets and sets the capsule height.
        /// </summary>
        /// <value>The capsule height.</value>
        public float Height
        {
            get => Direction.Length();
            set
            {
                // Keeps the direction and P0, moving only P1. A zero-length capsule has no
                // direction to keep.
                Vector3 dir = Direction;
                dir.Normalize();
                dir *= value;

                P1 = P0 + dir;
            }
        }
        #endregion

        #region Field
        public float Radius;                // Radius
        public Vector3 P0;                  //Center1
        public Vector3 P1;                  //Center2
        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Capsule"/> struct at the origin, pointing along the Y axis, with the specified height and radius.
        /// </summary>
        public Capsule(float height, float radius)
        {
            Radius = radius;
            P0 = Vector3.Zero;
            // A positive height puts P1 above P0 along +Y.
            P1 = P0 + Capsule.AxisY * height;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Capsule"/> struct with the specified end points and radius.
        /// </summary>
        /// <param name="point0">The first end point in world space.</param>
        /// <param name="point1">The second end point in world space.</param>
        /// <param name="radius"> Radius of capsule</param>
        public Capsule(Vector3 point0, Vector3 point1, float radius)
        {
            Radius = radius;
            this.P0 = point0;
            this.P1 = point1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Capsule"/> struct with the specified end points and radius.
        /// </summary>
        /// <param name="point0">The first end point in world space.</param>
        /// <param name="point1">The second end point in world space.</param>
        /// <param name="radius"> Radius of capsule</param>
        public Capsule(ref Vector3 point0, ref Vector3 point1, float radius)
        {
            Radius = radius;
            this.P0 = point0;
            this.P1 = point1;
        }

        #endregion

        /// <summary>
        /// Transforms the end points of a capsule by a matrix; the radius is kept unchanged.
        /// </summary>
        /// <param name="c">The capsule prior to transform.</param>
        /// <param name="matrix">The transform matrix.</param>
        /// <param name="res">When the method completes, contains the transformed capsule.</param>
        [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void Transform(ref Capsule c, ref Matrix matrix, out Capsule res)
        {
            // Start from a default value so every field of the out parameter is assigned before
            // use.
            res = new Capsule();

            // The radius is copied unchanged, so a scaling matrix moves the end points but does
            // not scale the radius.
            res.Radius = c.Radius;

            //transfrom P0
            Vector3.TransformCoordinate(ref c.P0, ref matrix, out res.P0);

            //transfrom P1
            Vector3.TransformCoordinate(ref c.P1, ref matrix, out res.P1);
        }
        /// <summary>
        /// Threshold for treating the determinant or a numerator as zero.
        /// </summary>
        public const float EPSILON = 0.0000001f;
        /// <summary>
        /// Computes how deeply two capsules overlap, using the closest points of their segments.
        /// </summary>
        /// <param name="S1">The capsule instance.</param>
        /// <param name="S2">The another capsule</param>
        /// <returns>The penetration depth of the two capsules,
        /// if capsules do not collide, returns zero </returns>
        public static float Intersect(ref Capsule S1, ref Capsule S2)
        {
            float s, t, c_dist2, det, a11, a12, a22,
                        b1, b2, _t, _s;

            Vector3 u, v, w;

            Vector3.Subtract(ref S1.P1, ref S1.P0, out u);
            Vector3.Subtract(ref S2.P1, ref S2.P0, out v);
            Vector3.Subtract(ref S1.P0, ref S2.P0, out w);

            Vector3.Dot(ref u, ref u, out a11);
            Vector3.Dot(ref u, ref v, out a12);
            Vector3.Dot(ref v, ref v, out a22);

            Vector3.Dot(ref u, ref w, out b1);
            Vector3.Dot(ref v, ref w, out b2);

            det = a11 * a22 - a12 * a12;

            t = _t = det;
            s = _s = det;

            // Near-parallel or degenerate segments make det tiny; the first segment is fixed at P0
            // (s = 0/1) and only the second is solved, so the division below stays finite.
            if (det < EPSILON)
            {
                s = 0.0f;
                _s = 1.0f;
                t = b2;
                _t = a22;
            }
            else
            {
                // s and t are kept unnormalized as numerators over det; the true parameters are
                // s/_s and t/_t, divided only after clamping.
                s = (a12 * b2 - a22 * b1);
                t = (a11 * b2 - a12 * b1);

                // Clamping s to an end of the first segment means t must be recomputed for that
                // end, so t's denominator switches to a22.
                if (s < 0.0f)
                {
                    s = 0.0f;
                    t = b2;
                    _t = a22;
                }
                else if (s > _s)
                {
                    s = _s;
                    // With s at P1 of the first segment, w becomes w + u, so t's numerator grows
                    // by a12.
                    t = b2 + a12;
                    _t = a22;
                }
            }

            //check segment boundaries

            if (t < 0.0f)
            {
                // Once t is clamped to an end of the second segment, s is solved again for that
                // fixed point and clamped to [0, 1] of the first.
                t = 0.0f;
                if (-b1 < 0.0f)
                    s = 0.0f;
                else if (-b1 > a11)
                    s = _s;
                else
                {
                    s = -b1;
                    _s = a11;
                }
            }
            else if (t > _t)
            {
                t = _t;
                if ((-b1 + a12) < 0.0f)
                    s = 0;
                else if ((-b1 + a12) > a11)
                    s = _s;
                else
                {
                    s = (-b1 + a12);
                    _s = a11;
                }
            }

            // A near-zero numerator is forced to zero so a zero denominator (a point capsule, a11
            // or a22 of 0) is never divided by.
            if (Math.Abs(s) < EPSILON) s = 0.0f;
            else s /= _s;

            if (Math.Abs(t) < EPSILON) t = 0.0f;
            else t /= _t;

            // u and v now hold the offsets along each segment to their closest points.
            Vector3.Multiply(ref u, s, out u);
            Vector3.Multiply(ref v, t, out v);

            Vector3 closestPointVect;
            // w + s*u - t*v is the vector between the two closest points; its length is the
            // segment-to-segment distance.
            Vector3.Subtract(ref u, ref v, out closestPointVect);
            Vector3.Add(ref w, ref closestPointVect, out closestPointVect);

            // Despite its name this is the distance, not its square.
            c_dist2 = closestPointVect.Length();

            // Depth is the sum of radii minus that distance, so two unit-radius capsules 1.5 apart
            // give 0.5; separated capsules give zero, never a negative value.
            return Math.Max(S1.Radius + S2.Radius - c_dist2, 0.0f);
        }
    }
}
