/*
 * Converts between SharpDX vectors, quaternions and matrices and the app's Vector3d2, Bounds and
 * Matrix4Data types, and builds local and world transforms for SceneNode hierarchies. The To
 * methods cast each component to float, and the From methods copy fields one by one into a default
 * struct. Parent nodes are fetched, used and disposed inside using blocks, and the world methods
 * recurse up that chain until Parent is null.
 */
using System;
using SharpDX;

internal static class TransformExtensions
{
    public static Vector3 ToVector3(this Vector3d2 value)
    {
        return new Vector3((float)value.X, (float)value.Y, (float)value.Z);
    }

    public static Vector3d2 FromVector3(this Vector3 value)
    {
        Vector3d2 result = default(Vector3d2);
        result.X = value.X;
        result.Y = value.Y;
        result.Z = value.Z;
        return result;
    }

    /// <summary>
    /// Bounds carries a quaternion here: Left, Top, Right and Bottom hold X, Y, Z and W in that
    /// order, matching FromQuaternion.
    /// </summary>
    public static Quaternion ToQuaternion(this Bounds value)
    {
        return new Quaternion((float)value.Left, (float)value.Top, (float)value.Right, (float)value.Bottom);
    }

    public static Bounds FromQuaternion(this Quaternion value)
    {
        Bounds result = default(Bounds);
        result.Left = value.X;
        result.Top = value.Y;
        result.Right = value.Z;
        result.Bottom = value.W;
        return result;
    }

    public static Matrix ToMatrix(this Matrix4Data value)
    {
        return new Matrix(
            (float)value.M11, (float)value.M12, (float)value.M13, (float)value.M14,
            (float)value.M21, (float)value.M22, (float)value.M23, (float)value.M24,
            (float)value.M31, (float)value.M32, (float)value.M33, (float)value.M34,
            (float)value.M41, (float)value.M42, (float)value.M43, (float)value.M44);
    }

    public static Matrix4Data FromMatrix(this Matrix value)
    {
        Matrix4Data result = default(Matrix4Data);
        result.M11 = value.M11;
        result.M12 = value.M12;
        result.M13 = value.M13;
        result.M14 = value.M14;
        result.M21 = value.M21;
        result.M22 = value.M22;
        result.M23 = value.M23;
        result.M24 = value.M24;
        result.M31 = value.M31;
        result.M32 = value.M32;
        result.M33 = value.M33;
        result.M34 = value.M34;
        result.M41 = value.M41;
        result.M42 = value.M42;
        result.M43 = value.M43;
        result.M44 = value.M44;
        return result;
    }

    public static bool HasParent(this SceneNode node)
    {
        // The parent handle is disposed right after the null test, so the call only answers the
        // question and keeps nothing alive.
        using (SceneNode parent = node.Parent)
        {
            return parent != null;
        }
    }

    public static T ProjectTransform<T>(this SceneNode node, Func<PartRecord, T> selector)
    {
        PartRecord transform;
        node.GetTransform(out transform);
        return selector(transform);
    }

    public static Matrix ComposeLocalMatrix(this SceneNode node)
    {
        PartRecord transform;
        node.GetTransform(out transform);
        // ChannelB supplies the rotation, JointInfoD the scale and JointInfoC the translation;
        // normalizing first means a non-unit stored value still yields a pure rotation.
        Quaternion rotation = ToQuaternion(transform.ChannelB);
        rotation.Normalize();
        // With SharpDX's row-vector convention this product applies scale, then rotation, then
        // translation to a point.
        return Matrix.Scaling(ToVector3(transform.JointInfoD)) * Matrix.RotationQuaternion(rotation) * Matrix.Translation(ToVector3(transform.JointInfoC));
    }

    /// <summary>
    /// The node's local matrix followed by its parents' up to the root.
    /// </summary>
    public static Matrix ComposeWorldMatrix(this SceneNode node)
    {
        using (SceneNode parent = node.Parent)
        {
            // For a node, its parent and the root, the result is local(node) * local(parent) *
            // local(root); each parent handle is disposed once the recursive call for it returns.
            return parent != null ? ComposeLocalMatrix(node) * ComposeWorldMatrix(parent) : ComposeLocalMatrix(node);
        }
    }

    public static Quaternion ComposeWorldRotation(this SceneNode node)
    {
        PartRecord transform;
        node.GetTransform(out transform);
        // Unlike ComposeLocalMatrix, the stored rotation is used here without normalizing.
        Quaternion rotation = ToQuaternion(transform.ChannelB);
        using (SceneNode parent = node.Parent)
        {
            if (parent != null)
            {
                // The parent's world rotation is the left operand, and recursion stops at the node
                // whose Parent is null.
                return ComposeWorldRotation(parent) * rotation;
            }
            return rotation;
        }
    }
}
