/*
 * Parses a line-based motion-capture text format into a skeleton rig, per-frame poses and an
 * optional set of textured skinned triangles, then builds a retargeter from it; the file also
 * holds NaN checks and a one-column matrix type. AnimationLoader reads its sections in a fixed
 * order: a mode header, the bone list up to "end", the mocap frames up to "end", then an optional
 * motiontransfer block. Every line passes through ReadLine, which strips comments and whitespace.
 * The first frame becomes both the bones' offsets and the reference pose, which BuildClip later
 * inspects to choose a root correction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.MotionTransfer;
using evveTix.EulerAngles;

/// <summary>
/// Static helpers that test vectors and quaternions component by component for NaN; IsNearZero
/// instead compares a quaternion's length against Epsilon.
/// </summary>
public sealed class NaNChecks {
    public static readonly float Epsilon = 1e-7f;

    public static bool IsNaN(Quaternion q) {
        if (float.IsNaN(q.X) || float.IsNaN(q.Y) || float.IsNaN(q.Z) || float.IsNaN(q.W)) {
            return true;
        }
        return false;
    }
    public static bool IsNearZero(Quaternion q) {
        // Length is the Euclidean norm of all four components, so (0, 0, 0, 1e-8) counts as near
        // zero.
        if (q.Length() < Epsilon) {
            return true;
        }
        return false;
    }


    public static bool IsNaN(Vector3 v) {
        if (float.IsNaN(v.X) || float.IsNaN(v.Y) || float.IsNaN(v.Z)) {
            return true;
        }
        return false;
    }
    public static bool IsNaN(System.Numerics.Vector3 v) {
        if (float.IsNaN(v.X) || float.IsNaN(v.Y) || float.IsNaN(v.Z)) {
            return true;
        }
        return false;
    }
    public static bool IsNaN(Vector2 v) {
        if (float.IsNaN(v.X) || float.IsNaN(v.Y)) {
            return true;
        }
        return false;
    }
}


/// <summary>
/// The rig lives in AnimationClipBase; reader, graphicsDevice and fullPath are shared by the
/// parsing methods, and rootCorrection is filled by ChangeRootIfNeeded for BuildClip.
/// </summary>
internal sealed class AnimationLoader : AnimationClipBase {
    TextReader reader;
    Quaternion rootCorrection = Quaternion.Identity;
    GraphicsDevice graphicsDevice;
    string fullPath;

    /// <summary>
    /// ReadLine drops everything from the first of these characters to the end of the line, so "3 0
    /// 1 2 # hip" becomes "3 0 1 2".
    /// </summary>
    static readonly char[] commentChars = new char[] { '#', ';' };

    public override void Load(string fileName, GraphicsDevice graphics) {
        // fullPath is recorded first because Load(TextReader) names the rig after it and
        // LoadMotionTransfer resolves texture paths against its folder.
        fullPath = Path.GetFullPath(fileName);
        base.Load(fileName, graphics);
    }
    public override void Load(Stream stream, GraphicsDevice graphics) {
        reader = new StreamReader(stream);
        graphicsDevice = graphics;
        Load(reader);
    }
    /// <summary>
    /// The header must be "mode" and "mocap3d" on two separate lines, compared case-insensitively
    /// after comments are stripped.
    /// </summary>
    public void Load(TextReader tr) {
        reader = tr;

        string line;

        line = ReadLine();
        if (line.ToLowerInvariant() != "mode") {
            throw new Exception("Expected \"mode mocap3d\"");
        }

        line = ReadLine();
        if (line.ToLowerInvariant() != "mocap3d") {
            throw new Exception("Expected \"mode mocap3d\"");
        }

        SetRig(new Skeleton());
        GetRig().Label = Path.GetFileNameWithoutExtension(fullPath);

        // Each bone line gives the name in token 1 and the parent index in token 2; token 0 is not
        // read. A parent must already be listed, since its index is looked up in Bones at that
        // moment, and a negative index leaves the bone without a parent.
        while ((line = ReadLine()).ToLowerInvariant() != "end") {
            string[] tokens = ContentHelpers.SplitCommandLine(line);
            SkeletonJoint bone = new SkeletonJoint(GetRig(), tokens[1]);
            GetRig().AddBone(bone);
            int parentIndex = int.Parse(tokens[2]);
            if (parentIndex >= 0) {
                GetRig().Bones[parentIndex].AddChild(bone);
            }
        }

        // A bone with the name returned by ResourceStrings4.GetString becomes the root when
        // present; otherwise the first listed bone does.
        SkeletonJoint root = GetRig().FindBone(ResourceStrings4.GetString(-194540944));
        if (root != null) {
            GetRig().RootBone = root;
        } else {
            GetRig().RootBone = GetRig().Bones[0];
        }
        GetRig().EndEffector = GetRig().RootBone;


        if ((line = ReadLine()).ToLowerInvariant() != "mocap") {
            throw new Exception("Expected \"mocap\"");
        }

        List<Pose3D> poses = new List<Pose3D>();
        Pose3D currentPose = null;

        // A "frame" line closes the pose being filled and starts a new one sized to the bone
        // count; any other line holds a bone index, three translation values and three Euler
        // angles converted to a quaternion.
        while ((line = ReadLine().ToLowerInvariant()) != "end") {

            if (line.ToLowerInvariant().StartsWith("frame")) {
                if (currentPose != null) {
                    poses.Add(currentPose);
                }
                currentPose = new Pose3D(GetRig().Bones.Count);
            }
            else {
                string[] tokens = ContentHelpers.SplitCommandLine(line);
                int boneIndex = int.Parse(tokens[0]);
                Vector3 translation;
                translation.X = ContentHelpers.ParseFloat(tokens[1]);
                translation.Y = ContentHelpers.ParseFloat(tokens[2]);
                translation.Z = ContentHelpers.ParseFloat(tokens[3]);
                translation /= 1;
                Quaternion quaternion;
                EulerAngles123 angles123 = new EulerAngles123() {
                    RX = ContentHelpers.ParseFloat(tokens[4]),
                    RY = ContentHelpers.ParseFloat(tokens[5]),
                    RZ = ContentHelpers.ParseFloat(tokens[6]),
                };
                quaternion = angles123.ToQuaternion();
                currentPose.Rotations[boneIndex] = quaternion;
                // The pose translation is taken only from the line whose bone index equals the
                // root bone's depth.
                if (boneIndex == GetRig().RootBone.GetDepth()) {
                    currentPose.Translation = translation;
                }
                // poses is still empty while the first frame is read, so only that frame's
                // translations become the bones' local offsets; later frames contribute rotations
                // and the pose translation.
                if (poses.Count == 0) {
                    GetRig().Bones[boneIndex].LocalTranslation = translation;
                }
            }
        }

        // The last frame has no following "frame" line to close it, so it is added here.
        poses.Add(currentPose);


        // Motion-transfer data follows the mocap end marker in the same stream, so it must be read
        // before the reader is closed.
        LoadMotionTransfer();

        reader.Close();

        // RefPose and CurrentPose are separate clones of the first frame, so changing one does not
        // alter the other; each bone's joint axis is set from the reference rotation at the same
        // index.
        GetRig().RefPose = poses[0].Clone();
        for (int i = 0; i < GetRig().Bones.Count; i++) {
            GetRig().Bones[i].Joint.SetAxisRotation(GetRig().RefPose.Rotations[i]);
        }
        GetRig().CurrentPose = poses[0].Clone();
        SetPoses(poses.ToArray());
    }

    void LoadMotionTransfer() {
        string line;

        // The block is optional: at end of input or on any other line nothing is built. Inside it,
        // each entry is a path line followed by three vertex lines, forming one triangle appended
        // to that path's list.
        if ((line = ReadLine()) != null) {
            if (line.ToLowerInvariant() == "motiontransfer") {
                Dictionary<string, List<ImportedSkinnedVertex>> dict = new Dictionary<string, List<ImportedSkinnedVertex>>();
                List<ImportedSkinnedVertex> vertexList;
                // paths keeps first-seen order so the meshes are created in file order rather than
                // in dictionary enumeration order.
                List<string> paths = new List<string>();
                while ((line = ReadLine().ToLowerInvariant()) != "end") {
                    string path = line;
                    if (dict.ContainsKey(path)) {
                        vertexList = dict[path];
                    } else {
                        paths.Add(path);
                        vertexList = new List<ImportedSkinnedVertex>();
                        dict.Add(path, vertexList);
                    }
                    vertexList.Add(ParseVertex(ReadLine()));
                    vertexList.Add(ParseVertex(ReadLine()));
                    vertexList.Add(ParseVertex(ReadLine()));
                }

                GetRig().Textures = new List<ImportedMeshData>(dict.Count);
                for (int n = 0; n < dict.Count; n++) {
                    ImportedMeshData meshData = new ImportedMeshData();
                    meshData.Culling = SharpDX.Direct3D11.CullMode.Front;
                    meshData.Vertices = dict[paths[n]].ToArray();

                    string texturePath = paths[n];
                    // A path without a backslash is treated as a bare name and gets ".jpg"
                    // appended; either way it is resolved against the folder of the loaded file.
                    if (!texturePath.Contains("\\")) {
                        texturePath += ".jpg";
                    }
                    string texturePath2 = Path.Combine(Path.GetDirectoryName(fullPath), texturePath);
                    meshData.Texture = ContentHelpers.LoadTexture(graphicsDevice, texturePath2);

                    GetRig().Textures.Add(meshData);
                }
            }
        }
    }

    /// <summary>
    /// Tokens are a bone index, position xyz, normal xyz and texture uv, with v flipped to 1 - v
    /// (0.25 becomes 0.75); an optional binding count may follow with bone/weight pairs.
    /// </summary>
    ImportedSkinnedVertex ParseVertex(string lin) {
        string[] tokens = ContentHelpers.SplitCommandLine(lin);
        ImportedSkinnedVertex vert = default(ImportedSkinnedVertex);
        int boneIdx = ContentHelpers.ParseInt(tokens[0]);
        vert.Position.X = ContentHelpers.ParseFloat(tokens[1]);
        vert.Position.Y = ContentHelpers.ParseFloat(tokens[2]);
        vert.Position.Z = ContentHelpers.ParseFloat(tokens[3]);
        vert.Normal.X = ContentHelpers.ParseFloat(tokens[4]);
        vert.Normal.Y = ContentHelpers.ParseFloat(tokens[5]);
        vert.Normal.Z = ContentHelpers.ParseFloat(tokens[6]);
        vert.TextureCoordinate.X = ContentHelpers.ParseFloat(tokens[7]);
        vert.TextureCoordinate.Y = 1 - ContentHelpers.ParseFloat(tokens[8]);
        if (tokens.Length > 9) {
            int bindingCount = ContentHelpers.ParseInt(tokens[9]);
            int j = 10;
            int[] boneIndices = new int[4];
            float[] weights = new float[4];
            float totWeight = 0;
            // At most four bindings are read; extra pairs are ignored, and unused slots keep bone
            // 0 with weight 0.
            for (int k = 0; k < bindingCount && k < 4; k++) {
                boneIndices[k] = ContentHelpers.ParseInt(tokens[j++]);
                weights[k] = ContentHelpers.ParseFloat(tokens[j++]);
                totWeight += weights[k];
            }
            // Weights are rescaled to sum to one, e.g. 3 and 1 become 0.75 and 0.25; if they sum
            // to zero or less, the first binding gets full weight.
            if (totWeight > 0) {
                for (int k = 0; k < bindingCount && k < 4; k++) {
                    weights[k] /= totWeight;
                }
            } else {
                weights[0] = 1;
            }
            vert.BlendIndices = new Vector4(boneIndices[0], boneIndices[1], boneIndices[2], boneIndices[3]);
            vert.BlendWeight = new Vector4(weights[0], weights[1], weights[2], weights[3]);
        } else {
            // Without binding data the vertex is rigidly bound to the leading bone index.
            vert.BlendIndices = new Vector4(boneIdx, 0, 0, 0);
            vert.BlendWeight = new Vector4(1, 0, 0, 0);
        }

        return vert;
    }
    /// <summary>
    /// Skips lines that begin with "//" at column 0, before trimming, then cuts at the first # or ;
    /// and trims. Blank lines come back as "", and null is returned only at end of input.
    /// </summary>
    string ReadLine() {
        string ans;
        do {
            ans = reader.ReadLine();
            if (ans == null) {
                break;
            }
        }
        while (ans.StartsWith("//"));

        if (ans != null) {
            int i = ans.IndexOfAny(commentChars);
            if (i >= 0) {
                ans = ans.Substring(0, i);
            }
            ans = ans.Trim();
        }
        return ans;
    }

    /// <summary>
    /// ChangeRootIfNeeded runs first so rootCorrection is current when its inverse is passed to the
    /// retargeter as the root rotation.
    /// </summary>
    public override MotionRetargeter BuildClip(Character3D skel) {
        ChangeRootIfNeeded();

        MotionRetargeter retargeter = MappingFactory.CreateChainMapping(skel, GetRig());

        retargeter.XmlNamespace = "Orig";
        retargeter.SetRootRotation(new EulerAngles123(Quaternion.Invert(rootCorrection)));
        retargeter.LegScale = 0.7f;
        retargeter.enableShoulderAdjust = true;
        return retargeter;
    }

    /// <summary>
    /// Uses the root's world position in the reference pose: if Y is smaller than X or Z, e.g. (10,
    /// 2, 0), the normalized reference rotation at the root depth's index becomes rootCorrection;
    /// otherwise the previous value, initially identity, is kept.
    /// </summary>
    private void ChangeRootIfNeeded() {
        Matrix abs = GetRig().RootBone.GetWorldMatrix(GetRig().RefPose);
        Vector3 pos = abs.TranslationVector;
        if (pos.Y < pos.X || pos.Y < pos.Z) {
            Quaternion res = GetRig().RefPose.Rotations[GetRig().RootBone.GetDepth()];
            res.Normalize();
            rootCorrection = res;
        }
    }
}

public partial class ColumnVector : Matrix3
{
    /// <summary>
    /// A ColumnVector is a Matrix3 with length rows and one column; the single-index indexer maps
    /// element i to cell [i, 0].
    /// </summary>
    public ColumnVector(int length)
        : base(length, 1)
    {
    }

    public ColumnVector(double[,] values)
        : base(values)
    {
    }

    /// <summary>
    /// Copies each array element into row i, so the vector length equals the array length.
    /// </summary>
    public ColumnVector(double[] initializer)
        : base(initializer.Length, 1)
    {
        for (int i = 0; i < RowCount(); ++i)
        {
            this[i, 0] = initializer[i];
        }
    }

    public int GetLength()
    {
        return RowCount();
    }

    /// <summary>
    /// Transposes the column into a one-row matrix before wrapping it as a Transform3.
    /// </summary>
    public Transform3 ToVector()
    {
        return new Transform3(Transposed());
    }

    /// <summary>
    /// For a single column the Frobenius norm is the Euclidean length, so (3, 4) becomes (0.6,
    /// 0.8).
    /// </summary>
    public void Normalize()
    {
        Divide(FrobeniusNorm());
    }

    /// <summary>
    /// The result's length follows left; each element is the sum of the matching rows.
    /// </summary>
    public static ColumnVector operator +(ColumnVector left, ColumnVector right)
    {
        ColumnVector result = new ColumnVector(left.RowCount());

        for (int dim = 0; dim < left.RowCount(); dim++)
        {
            result[dim] = left[dim] + right[dim];
        }

        return result;
    }

    /// <summary>
    /// Copies left into a new vector and scales the copy, so left itself is not passed to Scale;
    /// division works the same way.
    /// </summary>
    public static ColumnVector operator *(ColumnVector left, double right)
    {
        ColumnVector result = new ColumnVector(left.RowCount());

        for (int dim = 0; dim < left.RowCount(); dim++)
        {
            result[dim] = left[dim];
        }
        result.Scale(right);
        return result;
    }

    public static ColumnVector operator /(ColumnVector left, double right)
    {
        ColumnVector result = new ColumnVector(left.RowCount());

        for (int dim = 0; dim < left.RowCount(); dim++)
        {
            result[dim] = left[dim];
        }
        result.Divide(right);
        return result;
    }

    public double this[int primaryIndex]
    {
        get
        {
            return this[primaryIndex, 0];
        }
        set
        {
            this[primaryIndex, 0] = value;
        }
    }

    /// <summary>
    /// Sums products over left's length, e.g. (1, 2, 3)·(4, 5, 6) = 4 + 10 + 18 = 32.
    /// </summary>
    public static double Dot(ColumnVector left, ColumnVector right)
    {
        double result = 0;

        for (int dim = 0; dim < left.GetLength(); dim++)
        {
            result += left[dim] * right[dim];
        }

        return result;
    }
}
