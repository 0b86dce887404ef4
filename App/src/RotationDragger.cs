using System;
using SharpDX;

/// <summary>
/// A rotation ring handle that also turns a mouse drag into a rotation about one axis. The drag
/// angle is measured on screen around the projected pivot; the result is a rotation in the
/// target's parent space, to be multiplied before the rotation the target had at drag start.
/// </summary>
public sealed class RotationDragger : ModelNode
{
    /// <summary>
    /// What a drag turns: its own rotation, its parent's world rotation and the world point it
    /// turns about.
    /// </summary>
    public interface IRotationSource
    {
        Quaternion GetBaseRotation();
        Quaternion GetParentRotation();
        Vector3 GetPivotPosition();
    }

    private sealed class BoneRotationSource : IRotationSource
    {
        private readonly evveTix.CharacterAnimation.Bone3D bone;

        public BoneRotationSource(evveTix.CharacterAnimation.Bone3D bone)
        {
            this.bone = bone;
        }

        public Quaternion GetBaseRotation()
        {
            return bone.PoseRotation;
        }

        public Quaternion GetParentRotation()
        {
            return bone.Parent != null ? bone.Parent.GetAbsoluteRotation() : Quaternion.Identity;
        }

        public Vector3 GetPivotPosition()
        {
            return bone.WorldPosition;
        }
    }

    /// <summary>   Added to the source's pivot, so the drag turns about where the ring is drawn. </summary>
    public Vector3 offset;

    private readonly Scene2 scene;
    private bool dragging;
    private Vector3 parentAxis;
    private Vector3 worldAxis;
    private Vector3 pivot;
    private Vector2 startPoint;

    public RotationDragger(Scene2 scene) : base(LookupKeys.ShaderKeys.LookupKey6)
    {
        this.scene = scene;
        UseLighting = false;
    }

    public void BeginDrag(evveTix.CharacterAnimation.Bone3D bone, Vector3 axis, Vector2 point)
    {
        BeginDrag(new BoneRotationSource(bone), axis, point);
    }

    /// <summary>
    /// Takes the axis in the source's own frame and keeps it in parent and world space, as they
    /// are at drag start.
    /// </summary>
    public void BeginDrag(IRotationSource source, Vector3 axis, Vector2 point)
    {
        axis.Normalize();
        parentAxis = Vector3.TransformNormal(axis, Matrix.RotationQuaternion(source.GetBaseRotation()));
        worldAxis = Vector3.TransformNormal(parentAxis, Matrix.RotationQuaternion(source.GetParentRotation()));
        pivot = source.GetPivotPosition() + offset;
        startPoint = point;
        dragging = true;
    }

    /// <summary>
    /// The rotation from drag start to the given screen point; identity when no drag is active or
    /// the point sits on the pivot.
    /// </summary>
    public Quaternion UpdateRotation(Vector2 point)
    {
        if (!dragging)
            return Quaternion.Identity;
        Vector3 center3 = scene.Project(pivot);
        Vector2 center = new Vector2(center3.X, center3.Y);
        Vector2 from = startPoint - center;
        Vector2 to = point - center;
        if (from.LengthSquared() < 1e-6f || to.LengthSquared() < 1e-6f)
            return Quaternion.Identity;
        float screenAngle = (float)Math.Atan2(from.X * to.Y - from.Y * to.X, Vector2.Dot(from, to));
        float angle = screenAngle * GetScreenTurnSign();
        Quaternion rotation = Quaternion.RotationAxis(parentAxis, angle);
        rotation.Normalize();
        return rotation;
    }

    public void ClearDrag()
    {
        dragging = false;
    }

    /// <summary>
    /// +1 when a positive turn about the world axis turns the same way on screen as a positive
    /// screen angle, -1 otherwise: found by projecting a point near the pivot before and after a
    /// small turn.
    /// </summary>
    private float GetScreenTurnSign()
    {
        Vector3 side = Vector3.Cross(worldAxis, Vector3.UnitY);
        if (side.LengthSquared() < 1e-6f)
            side = Vector3.Cross(worldAxis, Vector3.UnitX);
        side.Normalize();
        Vector3 turned = Vector3.TransformNormal(side, Matrix.RotationAxis(worldAxis, 0.1f));
        Vector3 c = scene.Project(pivot);
        Vector3 a = scene.Project(pivot + side) - c;
        Vector3 b = scene.Project(pivot + turned) - c;
        return a.X * b.Y - a.Y * b.X >= 0f ? 1f : -1f;
    }
}
