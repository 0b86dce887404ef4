/*
 * Wraps a native scene handle held in a RefCountedHandle and exposes import, export, frame rate,
 * format, default camera name, cameras, root node, characters and default pose. Each accessor
 * acquires the handle, calls one FbxNative function, and passes the result code and a resource
 * message to ErrorChecker.Verify before returning any output. CloneSelf wraps a clone of the
 * handle. Equality, hashing and ToString all go through the wrapped handle rather than object
 * identity.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

internal sealed class SceneDocument : IDisposable, ISelfCopyable<SceneDocument>
{
    private readonly RefCountedHandle<SafeNativeHandle> value;

    /// <summary>
    /// Wraps an existing handle without creating a new scene; CloneSelf uses it.
    /// </summary>
    private SceneDocument(SafeNativeHandle value)
    {
        this.value=(RefCountedHandle<SafeNativeHandle>)value;
    }

    public SceneDocument()
    {
        var hr=FbxNative.StbtFbxSceneCreate(out var handle);
        ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194564964));
        this.value=(RefCountedHandle<SafeNativeHandle>)handle;
    }

    public void Dispose()
    {
        value.Dispose();
    }

    public SceneDocument CloneSelf()
        => new SceneDocument(value.Acquire().CloneSelf());

    internal SafeNativeHandle GetNativeHandle()
        => value.Acquire();

    public void LoadFile(string path)
    {
        if(string.IsNullOrEmpty(path))
            throw new ArgumentNullException(nameof(path));
        // Both checks run before the native import, so an empty path or a missing file never
        // reaches it.
        if(!System.IO.File.Exists(path))
            throw new System.IO.FileNotFoundException($"File '{path}' does not exist.", path);

        var hr=FbxNative.StbtFbxSceneImport(GetNativeHandle(), path);
        ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194564897));
    }

    public void SaveFile(string path)
    {
        if(string.IsNullOrEmpty(path))
            throw new ArgumentNullException(nameof(path));

        var dir=System.IO.Path.GetDirectoryName(path);
        // A bare file name has an empty directory part and passes, so only a named parent folder
        // must already exist.
        if(!string.IsNullOrEmpty(dir)&&!System.IO.Directory.Exists(dir))
            throw new System.IO.DirectoryNotFoundException($"Directory '{path}' does not exist.");

        var hr=FbxNative.StbtFbxSceneExport(GetNativeHandle(), path);
        ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194564293));
    }

    public double GetScale()
    {
        // Returns the scene frame rate read from the native side.
        var hr=FbxNative.StbtFbxSceneGetFrameRate(GetNativeHandle(), out var n);
        ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194564275));
        return n;
    }

    public void SetScale(double scale)
    {
        // Zero or negative rates, such as 0 or -30, throw before any native call.
        if(scale<=0)
            throw new System.ArgumentOutOfRangeException(nameof(scale), nameof(scale)+" >0 is required.");
        var hr=FbxNative.StbtFbxSceneSetFrameRate(GetNativeHandle(), scale);
        ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194564200));
    }

    public bool IsEnabled()
    {
        // The format call yields a label pair and a flag. Only the flag is returned here, while
        // GetSettings returns the pair.
        var hr=FbxNative.StbtFbxSceneGetFormat(GetNativeHandle(), out var v, out var r);
        ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194564192));
        return r;
    }

    public void SetEnabled(bool enabled)
    {
        // The current label is read first so that only the flag changes. SetSettings does the
        // reverse and keeps the current flag.
        var hr=FbxNative.StbtFbxSceneSetFormat(GetNativeHandle(), GetSettings().PrimaryLabel, enabled);
        ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194564171));
    }

    public PackedStringPair GetSettings()
    {
        var hr=FbxNative.StbtFbxSceneGetFormat(GetNativeHandle(), out var v, out var r);
        ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194564192));
        return v;
    }

    public void SetSettings(PackedStringPair settings)
    {
        var hr=FbxNative.StbtFbxSceneSetFormat(GetNativeHandle(), settings.PrimaryLabel, IsEnabled());
        ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194564171));
    }

    public string GetName()
        => NativeStringReader.ReadNativeString<SafeNativeHandle>(GetNativeHandle(), new NativeStringReader.NativeStringQuery<SafeNativeHandle>(FbxNative.StbtFbxSceneGetDefaultCameraName), ResourceStrings4.GetString(-194564134));

    public void SetName(string name)
    {
        // Unlike SceneNode.Name, this setter rejects an empty name as well as null.
        if(string.IsNullOrEmpty(name))
            throw new ArgumentNullException(ResourceStrings4.GetString(-194564102));
        var hr=FbxNative.StbtFbxSceneSetDefaultCameraName(GetNativeHandle(), name);
        ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194564606));
    }

    public void SetProperty(string name, Transform32 transform)
    {
        // Adds a camera with this name and transform to the scene.
        var hr=FbxNative.StbtFbxSceneAddCamera(GetNativeHandle(), name, in transform);
        ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194564574));
    }

    public void Refresh()
    {
        // Removes every camera from the scene.
        var hr=FbxNative.StbtFbxSceneRemoveAllCameras(GetNativeHandle());
        ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194564553));
    }

    public SceneNode RootNode {
        get {
            var hr=FbxNative.StbtFbxSceneGetRootNode(GetNativeHandle(), out var node);
            ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194564525));
            // An invalid root handle maps to null instead of a wrapper.
            if(node.IsInvalid)
                return null;
            return SceneNode.Wrap(node);
        }
    }

    public IReadOnlyList<SceneNode> GetNodes()
        => new NativeSequence(this);

    public void AddNode(string name, SceneNode node)
    {
        if(string.IsNullOrEmpty(name))
            throw new ArgumentNullException(ResourceStrings4.GetString(-194564486));
        if(node is null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194564491));
        // Only a node without a parent is accepted; it is added through the native character call.
        if(!(node.Parent is null))
            throw new ArgumentException(ResourceStrings4.GetString(-194564480), ResourceStrings4.GetString(-194564430));

        var hr=FbxNative.StbtFbxSceneAddCharacter(GetNativeHandle(), name, node.GetNativeHandle());
        ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194564403));
    }

    public NativeHandle ActiveView {
        get {
            var hr=FbxNative.StbtFbxSceneGetDefaultPose(GetNativeHandle(), out var view);
            ErrorChecker.Verify(hr, ResourceStrings4.GetString(-194564395));
            if(view.IsInvalid)
                return null;
            return NativeHandle.Wrap(view);
        }
    }

    public NativeList GetCursor()
        => new NativeList(this);

    public bool IsSameDocument(SceneDocument other)
    {
        if(other is null)
            return false;
        // Compares the wrapped handles, not object references.
        return other.value.Equals(value);
    }

    public override bool Equals(object obj)
    {
        var other=obj as SceneDocument;
        if(other is null)
            return false;
        return IsSameDocument(other);
    }

    public override int GetHashCode()
        => value.GetHashCode();

    public static bool operator ==(SceneDocument left, SceneDocument right)
    {
        // A null left side equals only a null right side. Otherwise IsSameDocument returns false
        // for a null right side.
        if(left is null)
            return right is null;
        return left.IsSameDocument(right);
    }

    public static bool operator !=(SceneDocument left, SceneDocument right)
        => !(left==right);

    public override string ToString()
        => value.ToString();
}
