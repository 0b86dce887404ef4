/*
 * Wraps a native scene node pointer in a RefCountedHandle and gives access to its name, field
 * record, mesh, parent and children. Each accessor calls one FbxNative function and checks the
 * result with ErrorChecker.Verify. Handles that come back invalid become null. Parent builds a new
 * wrapper on every read, so nodes should be compared with == or Equals, which compare the wrapped
 * pointers.
 */
using System;

internal sealed class SceneNode : IDisposable, ISelfCopyable<SceneNode>, IEquatable<SceneNode>
{
    private readonly RefCountedHandle<NativePointer> value;

    /// <summary>
    /// Wraps an existing pointer without creating a node; Wrap and CloneSelf use it.
    /// </summary>
    private SceneNode(NativePointer value)
    {
        this.value=(RefCountedHandle<NativePointer>)value;
    }

    public SceneNode()
    {
        var hr=FbxNative.StbtFbxNodeCreate(out var pointer);
        ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194571379));
        this.value=(RefCountedHandle<NativePointer>)pointer;
    }

    internal static SceneNode Wrap(NativePointer pointer)
        => new SceneNode(pointer);

    public void Dispose()
    {
        value.Dispose();
    }

    public SceneNode CloneSelf()
        => new SceneNode(value.Acquire().CloneSelf());

    internal NativePointer GetNativeHandle()
        => value.Acquire();

    public string Name {
        get => NativeStringReader.ReadNativeString<NativePointer>(GetNativeHandle(), new NativeStringReader.NativeStringQuery<NativePointer>(FbxNative.StbtFbxNodeGetName), ResourceStrings4.GetString(-194571362));
        set {
            // Only null is rejected here; an empty string goes on to the native setter.
            if(value==null)
                throw new ArgumentNullException(ResourceStrings4.GetString(-194571811));
            var hr=FbxNative.StbtFbxNodeSetName(GetNativeHandle(), value);
            ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194571360));
        }
    }

    public void GetTransform(out PartRecord record)
    {
        // Fills the caller's record from the node's fields; SetTransform writes a record back the
        // same way.
        var hr=FbxNative.StbtFbxNodeGetFields(GetNativeHandle(), out record);
        ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194571342));
    }

    public void SetTransform(in PartRecord record)
    {
        var hr=FbxNative.StbtFbxNodeSetFields(GetNativeHandle(), in record);
        ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194571322));
    }

    public ObjectHandle Mesh {
        get {
            var hr=FbxNative.StbtFbxNodeGetMesh(GetNativeHandle(), out var mesh);
            ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194571286));
            // An invalid mesh handle, meaning the node has no mesh, is returned as null.
            if(mesh.IsInvalid)
                return null;
            return ObjectHandle.Create(mesh);
        }
    }

    public SceneNode Parent {
        get {
            var hr=FbxNative.StbtFbxNodeGetParent(GetNativeHandle(), out var parent);
            ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194571268));
            // A node without a parent gets an invalid handle and so returns null, which
            // SceneDocument.AddNode requires.
            if(parent.IsInvalid)
                return null;
            return Wrap(parent);
        }
    }

    public NativeCollection GetChildren()
        => new NativeCollection(this);

    public bool Equals(SceneNode other)
    {
        if(other is null)
            return false;
        // Equal when both wrap equal pointers, even if the wrappers are different objects.
        return other.value.Equals(value);
    }

    public override bool Equals(object obj)
    {
        var other=obj as SceneNode;
        if(other is null)
            return false;
        return Equals(other);
    }

    public override int GetHashCode()
        => value.GetHashCode();

    public static bool operator ==(SceneNode left, SceneNode right)
    {
        // A null left side equals only a null right side. Otherwise Equals returns false for a
        // null right side.
        if(left is null)
            return right is null;
        return left.Equals(right);
    }

    public static bool operator !=(SceneNode left, SceneNode right)
        => !(left==right);

    public override string ToString()
        => value.ToString();
}
