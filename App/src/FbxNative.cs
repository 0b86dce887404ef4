/*
 * Declares the P/Invoke entry points into the native fbxlib library, all Cdecl and all returning
 * NativeResult, for scenes, nodes, animations, per-node animation tracks, meshes, control points
 * and polygons. Each object comes back through an out parameter in a wrapper type of its own kind,
 * and each kind also has reference and release calls taking a raw nint. Lists are read by pairing
 * a count call with an indexed get call, while per-frame and blend data cross as unmanaged arrays
 * with an element count. Names and paths go out as UTF-16, log text and the format name as ANSI,
 * and text coming back lands in a caller buffer sized by a length passed by reference.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Static and stateless, it only groups the declarations; a failure comes back as a NativeResult
/// value, not as an exception, so every caller has to check the result itself.
/// </summary>
internal static class FbxNative
{
    /// <summary>
    /// Cdecl matches every entry point below, and tag and message are marshalled from ANSI strings
    /// into managed strings before the delegate body runs, so they are only valid as managed
    /// copies.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FbxLogCallback(nint userData, LogLevel level, [MarshalAs(UnmanagedType.LPStr)] string tag, [MarshalAs(UnmanagedType.LPStr)] string message);

    /// <summary>
    /// The level uses the same LogLevel type the callback receives.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_logging_set_level", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxLoggingSetLevel(LogLevel level);
    /// <summary>
    /// The delegate handed over here must stay referenced from managed code, for example in a
    /// static field, for as long as native code may call it, because the garbage collector does not
    /// track the function pointer held on the native side; userData is an opaque nint sent along
    /// with it.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_logging_set_custom_function", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxLoggingSetCustomFunction(FbxNative.FbxLogCallback callback, nint userData);
    /// <summary>
    /// Version strings are read by pairing this count with StbtFbxVersionGet per index; with a
    /// count of 3 the indices are 0, 1 and 2, and since the index is an unsigned nuint, a negative
    /// int cast to it in an unchecked context wraps to a huge value instead of failing.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_version_count", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxVersionCount(out nuint count);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_version_get", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxVersionGet(nuint index, out PackedStringPair version);
    /// <summary>
    /// The marshaller creates the SafeNativeHandle for the out parameter itself, so a wrapper
    /// object exists even when the result reports a failure; check the result and the handle's
    /// IsInvalid before passing it on.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_create", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneCreate(out SafeNativeHandle scene);
    /// <summary>
    /// Reference and release take a bare nint instead of the SafeNativeHandle wrapper, so they work
    /// on a raw pointer value that is not held in a wrapper.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_reference", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneReference(nint scene);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_release", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneRelease(nint scene);
    /// <summary>
    /// File paths cross as UTF-16 (LPWStr), so characters outside the ANSI code page reach the
    /// native side unchanged.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_import", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneImport(SafeNativeHandle scene, [MarshalAs(UnmanagedType.LPWStr)] string filePath);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_export", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneExport(SafeNativeHandle scene, [MarshalAs(UnmanagedType.LPWStr)] string filePath);
    /// <summary>
    /// The frame rate crosses as a double in both directions, with no conversion on the managed
    /// side.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_get_frame_rate", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneGetFrameRate(SafeNativeHandle scene, out double frameRate);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_set_frame_rate", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneSetFrameRate(SafeNativeHandle scene, double frameRate);
    /// <summary>
    /// The format name comes back packed in a PackedStringPair but goes in through
    /// StbtFbxSceneSetFormat as an ANSI string; isBinary has no MarshalAs, so in both calls it
    /// crosses as a 4-byte Win32 BOOL, which the native signature has to match.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_get_format", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneGetFormat(SafeNativeHandle scene, out PackedStringPair format, out bool isBinary);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_set_format", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneSetFormat(SafeNativeHandle scene, [MarshalAs(UnmanagedType.LPStr)] string format, bool isBinary);
    /// <summary>
    /// Text is read into a caller-supplied unmanaged buffer whose size goes in through length by
    /// reference, so the native side can write a length back; node names, animation names and the
    /// diffuse texture path use the same buffer-and-length shape, while the setter takes a UTF-16
    /// string.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_get_default_camera_name", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneGetDefaultCameraName(SafeNativeHandle scene, nint buffer, ref nuint length);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_set_default_camera_name", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneSetDefaultCameraName(SafeNativeHandle scene, [MarshalAs(UnmanagedType.LPWStr)] string name);
    /// <summary>
    /// The in modifier sends the Transform32 as a pointer to the caller's value, marked read-only
    /// on the managed side.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_add_camera", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneAddCamera(SafeNativeHandle scene, [MarshalAs(UnmanagedType.LPWStr)] string name, in Transform32 transform);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_remove_all_cameras", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneRemoveAllCameras(SafeNativeHandle scene);
    /// <summary>
    /// The nodes of a scene can be reached as one root to walk with StbtFbxNodeGetChild, or as a
    /// flat list through the node count and StbtFbxSceneGetNode.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_get_root_node", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneGetRootNode(SafeNativeHandle scene, out NativePointer node);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_get_node_count", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneGetNodeCount(SafeNativeHandle scene, out nuint count);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_get_node", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneGetNode(SafeNativeHandle scene, nuint index, out NativePointer node);
    /// <summary>
    /// The character takes an existing node as its root, so that NativePointer has to be obtained
    /// first, for instance from StbtFbxSceneGetRootNode or StbtFbxNodeCreate.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_add_character", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneAddCharacter(SafeNativeHandle scene, [MarshalAs(UnmanagedType.LPWStr)] string name, NativePointer rootNode);
    /// <summary>
    /// The default pose comes back in a SafeDeviceHandle, the same wrapper type the animation calls
    /// take.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_get_default_pose", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneGetDefaultPose(SafeNativeHandle scene, out SafeDeviceHandle pose);
    /// <summary>
    /// Animations follow the count-then-get pattern; StbtFbxSceneAddAnimation and
    /// StbtFbxSceneRemoveAllAnimations are the only ways shown to change the scene's list.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_get_animation_count", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneGetAnimationCount(SafeNativeHandle scene, out nuint count);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_get_animation", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneGetAnimation(SafeNativeHandle scene, nuint index, out SafeDeviceHandle animation);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_add_animation", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneAddAnimation(SafeNativeHandle scene, SafeDeviceHandle animation);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_scene_remove_all_animations", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxSceneRemoveAllAnimations(SafeNativeHandle scene);
    /// <summary>
    /// A node created here is linked with StbtFbxNodeAddChild, whose first argument is the parent
    /// and second the child; swapping them changes which node ends up under which.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_create", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxNodeCreate(out NativePointer node);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_reference", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxNodeReference(nint node);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_release", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxNodeRelease(nint node);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_get_name", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxNodeGetName(NativePointer node, nint buffer, ref nuint length);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_set_name", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxNodeSetName(NativePointer node, [MarshalAs(UnmanagedType.LPWStr)] string name);
    /// <summary>
    /// Fields travel as one whole PartRecord, out for reading and by read-only reference for
    /// writing, so changing a single field is a read, modify and write of the full record.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_get_fields", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxNodeGetFields(NativePointer node, out PartRecord fields);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_set_fields", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxNodeSetFields(NativePointer node, in PartRecord fields);
    /// <summary>
    /// Parent and children give the two directions of the hierarchy; children are read by count and
    /// index like the other lists.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_get_parent", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxNodeGetParent(NativePointer node, out NativePointer parent);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_get_children_count", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxNodeGetChildrenCount(NativePointer node, out nuint count);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_get_child", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxNodeGetChild(NativePointer node, nuint index, out NativePointer child);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_add_child", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxNodeAddChild(NativePointer node, NativePointer child);
    /// <summary>
    /// The NativeHandle3 returned here is the first argument of every StbtFbxMesh call except
    /// reference and release.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_get_mesh", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxNodeGetMesh(NativePointer node, out NativeHandle3 mesh);
    /// <summary>
    /// The frame count is fixed as an argument at creation and only read back afterwards through
    /// StbtFbxAnimationGetFrameCount; no setter for it is declared.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_animation_create", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxAnimationCreate(nuint frameCount, out SafeDeviceHandle animation);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_animation_reference", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxAnimationReference(nint animation);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_animation_release", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxAnimationRelease(nint animation);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_animation_get_frame_count", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxAnimationGetFrameCount(SafeDeviceHandle animation, out nuint frameCount);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_animation_get_name", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxAnimationGetName(SafeDeviceHandle animation, nint buffer, ref nuint length);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_animation_set_name", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxAnimationSetName(SafeDeviceHandle animation, [MarshalAs(UnmanagedType.LPWStr)] string name);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_animation_get_node_animation_count", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxAnimationGetNodeAnimationCount(SafeDeviceHandle animation, out nuint count);
    /// <summary>
    /// Node animations are read by count and index; a new one from StbtFbxNodeAnimationCreate is
    /// attached through StbtFbxAnimationAddNodeAnimation.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_animation_get_node_animation", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxAnimationGetNodeAnimation(SafeDeviceHandle animation, nuint index, out SafeNativeHandle2 nodeAnimation);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_animation_add_node_animation", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxAnimationAddNodeAnimation(SafeDeviceHandle animation, SafeNativeHandle2 nodeAnimation);
    /// <summary>
    /// The node animation is created from a NativePointer node, which StbtFbxNodeAnimationGetNode
    /// later returns.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_animation_create", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxNodeAnimationCreate(NativePointer node, out SafeNativeHandle2 nodeAnimation);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_animation_reference", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxNodeAnimationReference(nint nodeAnimation);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_animation_release", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxNodeAnimationRelease(nint nodeAnimation);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_animation_get_node", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxNodeAnimationGetNode(SafeNativeHandle2 nodeAnimation, out NativePointer node);
    /// <summary>
    /// Every track reader takes an array pointer plus a count by reference, and every writer a
    /// pointer plus a count by value; the array has to stay pinned, for example inside fixed, for
    /// the whole call, and its element struct layout must match the native one.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_animation_get_translations", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern NativeResult StbtFbxNodeAnimationGetTranslations(SafeNativeHandle2 nodeAnimation, Vector3d2* translations, ref nuint count);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_animation_set_translations", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern NativeResult StbtFbxNodeAnimationSetTranslations(SafeNativeHandle2 nodeAnimation, Vector3d2* translations, nuint count);
    /// <summary>
    /// Rotations use the Bounds element type, while translations, export angles and scales use
    /// Vector3d2, so a rotation buffer cannot be reused for the other tracks.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_animation_get_rotations", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern NativeResult StbtFbxNodeAnimationGetRotations(SafeNativeHandle2 nodeAnimation, Bounds* rotations, ref nuint count);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_animation_set_rotations", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern NativeResult StbtFbxNodeAnimationSetRotations(SafeNativeHandle2 nodeAnimation, Bounds* rotations, nuint count);
    /// <summary>
    /// Export angles are a track of their own beside the rotations, with the same pointer-and-count
    /// calls.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_animation_get_angles_for_export", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern NativeResult StbtFbxNodeAnimationGetAnglesForExport(SafeNativeHandle2 nodeAnimation, Vector3d2* angles, ref nuint count);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_animation_set_angles_for_export", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern NativeResult StbtFbxNodeAnimationSetAnglesForExport(SafeNativeHandle2 nodeAnimation, Vector3d2* angles, nuint count);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_animation_get_scales", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern NativeResult StbtFbxNodeAnimationGetScales(SafeNativeHandle2 nodeAnimation, Vector3d2* scales, ref nuint count);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_animation_set_scales", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern NativeResult StbtFbxNodeAnimationSetScales(SafeNativeHandle2 nodeAnimation, Vector3d2* scales, nuint count);
    /// <summary>
    /// Each Matrix4Data element is 16 doubles, or 128 bytes, so a buffer for 30 global transforms
    /// occupies 30 × 128 = 3840 bytes.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_animation_get_global_transforms", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern NativeResult StbtFbxNodeAnimationGetGlobalTransforms(SafeNativeHandle2 nodeAnimation, Matrix4Data* globalTransforms, ref nuint count);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_node_animation_set_global_transforms", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern NativeResult StbtFbxNodeAnimationSetGlobalTransforms(SafeNativeHandle2 nodeAnimation, Matrix4Data* globalTransforms, nuint count);
    /// <summary>
    /// Like the other kinds, the mesh has reference and release calls that take a raw nint rather
    /// than its NativeHandle3 wrapper.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_mesh_reference", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxMeshReference(nint mesh);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_mesh_release", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxMeshRelease(nint mesh);
    /// <summary>
    /// Control points and polygons follow the count-then-get pattern, with nuint indices.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_mesh_get_control_point_count", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxMeshGetControlPointCount(NativeHandle3 mesh, out nuint count);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_mesh_get_control_point", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxMeshGetControlPoint(NativeHandle3 mesh, nuint index, out NativeHandleWrapper controlPoint);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_mesh_get_polygon_count", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxMeshGetPolygonCount(NativeHandle3 mesh, out nuint count);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_mesh_get_polygon", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxMeshGetPolygon(NativeHandle3 mesh, nuint index, out SafeNativeHandle3 polygon);
    /// <summary>
    /// Each TransformPair holds two Matrix4Data values, 256 bytes, so a buffer of 4 entries takes 4
    /// × 256 = 1024 bytes.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_mesh_get_transforms", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern NativeResult StbtFbxMeshGetTransforms(NativeHandle3 mesh, TransformPair* transforms, ref nuint count);
    /// <summary>
    /// The texture path comes back through the same caller buffer and by-reference length as the
    /// name getters.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_mesh_get_diffuse_texture_file_path", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxMeshGetDiffuseTextureFilePath(NativeHandle3 mesh, nint buffer, ref nuint length);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_mesh_control_point_reference", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxMeshControlPointReference(nint controlPoint);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_mesh_control_point_release", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxMeshControlPointRelease(nint controlPoint);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_mesh_control_point_get_position", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxMeshControlPointGetPosition(NativeHandleWrapper controlPoint, out Vector3d2 position);
    /// <summary>
    /// Blend indices (uint) and blend weights (double) are read by two separate calls, each with
    /// its own count, so pairing index i with weight i only holds when both calls report the same
    /// count.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_mesh_control_point_get_node_blend_indices", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern NativeResult StbtFbxMeshControlPointGetNodeBlendIndices(NativeHandleWrapper controlPoint, uint* blendNodeIndices, ref nuint count);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_mesh_control_point_get_blend_weights", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern NativeResult StbtFbxMeshControlPointGetBlendWeights(NativeHandleWrapper controlPoint, double* blendWeights, ref nuint count);
    /// <summary>
    /// Polygons have their own reference and release calls on a raw nint, like the other kinds.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_mesh_polygon_reference", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxMeshPolygonReference(nint polygon);
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_mesh_polygon_release", CallingConvention = CallingConvention.Cdecl)]
    public static extern NativeResult StbtFbxMeshPolygonRelease(nint polygon);
    /// <summary>
    /// Polygon vertices come back as a Pose array through the same pointer-and-count-by-reference
    /// pattern as the track readers.
    /// </summary>
    [DllImport("fbxlib", EntryPoint = "stbt_fbx_mesh_polygon_get_vertices", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern NativeResult StbtFbxMeshPolygonGetVertices(SafeNativeHandle3 polygon, Pose* vertices, ref nuint count);
}
