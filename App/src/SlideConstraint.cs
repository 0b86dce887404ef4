/*
 * Rotates a bone so its direction toward its child swings to a point near the midpoint of two
 * alignment positions. The bone keeps its original distance to the child, and the point is lifted
 * when it falls below a minimum height. ApplyLimit must run before Solve, because it stores the
 * coefficient that scales the offset and the height limit. Solve applies the pose to the
 * grandparent, the bone and the child, then asks ComputeRotation for a rotation. When one comes
 * back, Solve combines it with the grandparent's rotation, recomputes the bone's matrices and
 * reports the rotation to the token by bone index.
 */
using System.Numerics;

internal sealed class SlideConstraint
{
    private readonly Bone boneParent;
    private readonly Bone bone;
    private readonly Bone boneChild;
    private readonly bool rightFacing;
    private float scale;

    public SlideConstraint(Bone parent, Bone child, bool facingRight)
    {
        this.bone = parent;
        this.boneChild = child;
        // Parent returns the bone field, so that field must be set first; this stores the passed
        // bone's own parent.
        this.boneParent = Parent.Parent;
        this.rightFacing = facingRight;
    }

    private Bone BoneParent { get { return this.boneParent; } }

    public Bone Parent { get { return this.bone; } }

    public Bone GetTarget()
    {
        return this.boneChild;
    }

    /// <summary>
    /// Until this runs, scale is 0, which makes both the sideways offset and the height limit in
    /// ComputeRotation zero.
    /// </summary>
    public void ApplyLimit(IPoseTarget token, float scale)
    {
        this.Parent.GetTransform()?.ApplyFilter(token, default(float?));
        this.scale = scale;
    }

    public void Solve(Vector3 aimUp, Vector3 aimLeft, IPoseTarget token)
    {
        token.ApplyPose(this.BoneParent);
        token.ApplyPose(this.Parent);
        token.ApplyPose(this.GetTarget());
        // The bone's position fills three position slots and the child's position is the inside
        // position.
        Quaternion? delta = SlideConstraint.ComputeRotation(this.scale, this.Parent.GetPoseAbsoluteRotation(), this.BoneParent.GetRotation(), this.Parent.Position, this.Parent.Position, this.GetTarget().Position, this.Parent.Position, aimUp, aimLeft, this.rightFacing);
        if (delta.HasValue)
        {
            this.Parent.SetRotation(this.BoneParent.GetRotation() * delta.Value);
            this.Parent.CalcMatrices(true);
            token.SetRotation(this.Parent.GetBoneIndex(), this.Parent.GetRotation());
        }
    }

    public static Quaternion? ComputeRotation(float coeff, Quaternion parentOriginalOrientation, Quaternion chestOrientation, Vector3 chestChestPosition,
        Vector3 chestPosition, Vector3 insidePosition, Vector3 outsidePosition,
        Vector3 alignmentUp, Vector3 alignmentLeft, bool rightFacing)
    {
        // NaN in outsidePosition, alignmentUp or alignmentLeft gives null; chestPosition and
        // insidePosition are not checked.
        if (!VectorExtensions2.HasNaN(outsidePosition) && !VectorExtensions2.HasNaN(alignmentUp) && !VectorExtensions2.HasNaN(alignmentLeft))
        {
            Vector3 chestLeft = Vector3.Subtract(insidePosition, chestPosition);
            // Also null when the current direction has a negative dot product with the vector from
            // outsidePosition to alignmentUp.
            if (Vector3.Dot(chestLeft, Vector3.Subtract(alignmentUp, outsidePosition)) < 0.0f)
            {
                return null;
            }
            float chestLeftLength = chestLeft.Length();
            chestLeft = VectorExtensions2.Normalized(chestLeft);
            Vector3 sideMedianTmp = Vector3.Subtract(alignmentLeft, alignmentUp);
            sideMedianTmp = VectorExtensions2.Normalized(sideMedianTmp);
            Vector3 sideMedianPosition = 0.5f * (alignmentUp + alignmentLeft);
            // Sideways nudge perpendicular to the line between the alignment points, its sign set
            // by rightFacing; its length is 0.03 * coeff / 1.75, so 0.03 when coeff is 1.75. The
            // point built below keeps the original distance chestLeftLength.
            Vector3 chestToShoulder = VectorExtensions2.Normalized((rightFacing ? 1 : -1) * Vector3.Cross(sideMedianTmp, Vector3.Subtract(sideMedianPosition, chestChestPosition))) * 0.03f * coeff / 1.75f;
            Vector3 _shoulderPosition = Vector3.Subtract(Vector3.Add(sideMedianPosition, chestToShoulder), chestChestPosition);
            _shoulderPosition = VectorExtensions2.Normalized(_shoulderPosition);
            Vector3 shoulderPosition = Vector3.Add(chestChestPosition, Vector3.Multiply(chestLeftLength, _shoulderPosition));
            // The height floor is 0.0245 when coeff is 1.75.
            float limit = 0.0245f * coeff / 1.75f;
            if (shoulderPosition.Y < limit)
            {
                // v1 is the normal of the plane through chestChestPosition, the midpoint and the
                // new point. Divided by its Z it reads (nx, ny, 1), so a relative point (x, d, z)
                // lies on the plane when z = -nx*x - ny*d.
                Vector3 v1 = Vector3.Cross(Vector3.Subtract(sideMedianPosition, chestChestPosition), Vector3.Subtract(shoulderPosition, chestChestPosition));
                if (System.Math.Abs(v1.Z) > 0.0001f)
                {
                    v1 = Vector3.Divide(v1, v1.Z);
                    float d = limit - chestChestPosition.Y;
                    float m = v1.Y * d;
                    float a = 1 + v1.X * v1.X;
                    float b = 2 * v1.X * m;
                    // Substituting that z into x^2 + d^2 + z^2 = L^2 gives a*x^2 + b*x + c = 0;
                    // with nx = ny = 0, d = 0.3 and L = 0.5, c = -0.16 and the roots give the
                    // points (±0.4, 0.3, 0).
                    float c = m * m + d * d - chestLeftLength * chestLeftLength;
                    float discriminant = b * b - 4 * a * c;
                    if (discriminant >= 0.0f)
                    {
                        double s = System.Math.Sqrt(discriminant);
                        float x1 = (float)(-b + s) / (2 * a);
                        float x2 = (float)(-b - s) / (2 * a);
                        Vector3 v2 = new Vector3(x1, d, -v1.X * x1 - m);
                        Vector3 v3 = new Vector3(x2, d, -v1.X * x2 - m);
                        Vector3 u = Vector3.Subtract(sideMedianPosition, chestChestPosition);
                        float s1 = Vector3.Dot(v2, u);
                        float s2 = Vector3.Dot(v3, u);
                        // The candidate further along the midpoint direction wins; when |v1.Z| is
                        // at most 0.0001 or the discriminant is negative, the point stays
                        // unchanged.
                        shoulderPosition = Vector3.Add(chestChestPosition, s1 > s2 ? v2 : v3);
                    }
                }
            }
            chestToShoulder = Vector3.Subtract(shoulderPosition, chestChestPosition);
            chestToShoulder = VectorExtensions2.Normalized(chestToShoulder);
            Quaternion iq = Quaternion.Inverse(chestOrientation);
            // The new and the original directions are both expressed in chestOrientation's frame
            // by applying its inverse.
            Vector3 chestToShoulderT = Vector3.Transform(chestToShoulder, iq);
            chestToShoulderT = VectorExtensions2.Normalized(chestToShoulderT);
            Vector3 initialChestToShoulder = Vector3.Transform(chestLeft, iq);
            initialChestToShoulder = VectorExtensions2.Normalized(initialChestToShoulder);
            // The double cross product with UnitY strips the Y component, leaving each direction's
            // horizontal part for the angle about Y.
            Vector3 x = Vector3.Cross(Vector3.Cross(Vector3.UnitY, initialChestToShoulder), Vector3.UnitY);
            Vector3 y = Vector3.Cross(Vector3.Cross(Vector3.UnitY, chestToShoulderT), Vector3.UnitY);
            float yAngle = VectorExtensions2.SignedAngle(x, y, Vector3.UnitY);
            Quaternion auxQ = Quaternion.CreateFromAxisAngle(Vector3.UnitY, yAngle);
            Vector3 alignPlaneCtrl = Vector3.Transform(initialChestToShoulder, auxQ);
            Vector3 desiredZDirection = Vector3.Transform(Vector3.UnitX, auxQ * parentOriginalOrientation);
            // The second angle is taken about UnitX carried by auxQ * parentOriginalOrientation,
            // and the normalized product of the three rotations is returned.
            float zAngle = VectorExtensions2.SignedAngle(alignPlaneCtrl, chestToShoulderT, desiredZDirection);
            return VectorExtensions2.Normalized(parentOriginalOrientation * auxQ * Quaternion.CreateFromAxisAngle(desiredZDirection, zAngle));
        }
        return null;
    }
}
