using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using evveTix.CharacterAnimation;
using evveTix.Skinning;

using SharpDX;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Computes the vertices and vertex normals of a character mesh
/// for a given actor appearance and uploads them to the GPU.
/// </summary>
public sealed class CharacterSkinner : IDisposable
{
    /// <summary>
    /// Sorted by vertex index only, so all links of one vertex form a contiguous run that linkEnds
    /// indexes.
    /// </summary>
    private struct VertexFaceLink : IComparable<CharacterSkinner.VertexFaceLink>
    {
        public uint vertexIndex;
        public uint faceIndex;

        public int CompareTo(CharacterSkinner.VertexFaceLink other)
        {
            return vertexIndex.CompareTo(other.vertexIndex);
        }
    }

    // The graphics device
    private GraphicsDevice device;

    // Applies the body shape of an actor appearance
    private BodyShapeApplier shapeApplier;

    // The character being animated
    private Character3D character;

    private SkinnedCharacter skinnedCharacter;

    // The topology information for this character's mesh / skeleton
    private SkinnedCharacter skeleton;

    // Vertex data of the mesh
    private VertexData[] vertexData;

    private VertexData[] originalVertexData;

    // Intermediate buffer
    private BatchSkinningCompute.InputVertex[] skinningData;

    // GPU buffer holding the computed vertices
    public readonly Buffer<BatchSkinningCompute.InputVertex> skinningBuffer;

    // Number of vertex-triangle links
    private uint linkCount;

    // Number of vertices
    private uint vertexCount;

    // List of vertices and the neighboring triangles
    private CharacterSkinner.VertexFaceLink[] links;

    // List of triangle normals; index is link; output
    private Vector3[] linkNormals;

    // End of neighbor list in array of links for each vertex; index is vertex; input
    private uint[] linkEnds;

    // Vertex normals
    private Vector3[] vertexNormals;

    /// <summary>
    /// The shape is applied to character's own skeleton; skeleton takes the resulting proportions
    /// and gives the triangles. Both come from the same meshes, so their vertices match.
    /// </summary>
    public CharacterSkinner(SharpDX.Toolkit.Content.ContentManager content, SkinnedCharacter character, SkinnedCharacter skeleton)
    {
        SetDevice(GraphicsDeviceExtensions.GetGraphicsDevice(content));
        shapeApplier = new BodyShapeApplier(character);
        this.character = character.GetCharacter();
        SetSkeleton(skeleton);
        vertexData = character.BuildRenderVertices();
        SetVertexCount((uint)vertexData.Length);
        // Bone indices and weights travel in the Tangent and Binormal channels, as the shape
        // applier reads them.
        var data = new BatchSkinningCompute.InputVertex[vertexData.Length];
        for (int i = 0; i < data.Length; i++)
        {
            data[i].Normal = (Vector4)vertexData[i].Tangent;
            data[i].BoneIndices = (Vector4)vertexData[i].Binormal;
        }
        SetSkinningData(data);
        skinningBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<BatchSkinningCompute.InputVertex>(device, data.Length);
        // One link per triangle corner.
        ushort[] indices = skeleton.GetIndices();
        SetLinkCount((uint)indices.Length);
        links = new CharacterSkinner.VertexFaceLink[indices.Length];
        for (int i = 0; i < indices.Length; i++)
        {
            links[i].vertexIndex = indices[i];
            links[i].faceIndex = (uint)(i / 3);
        }
        Array.Sort(links);
        linkEnds = new uint[vertexData.Length];
        foreach (CharacterSkinner.VertexFaceLink link in links)
        {
            linkEnds[link.vertexIndex]++;
        }
        for (int v = 1; v < linkEnds.Length; v++)
        {
            linkEnds[v] += linkEnds[v - 1];
        }
        linkNormals = new Vector3[indices.Length];
        vertexNormals = new Vector3[vertexData.Length];
    }

    protected GraphicsDevice GetDevice()
    {
        return device;
    }

    private void SetDevice(GraphicsDevice a)
    {
        device = a;
    }

    protected SkinnedCharacter GetSkeleton()
    {
        return skeleton;
    }

    private void SetSkeleton(SkinnedCharacter a)
    {
        skeleton = a;
    }

    protected BatchSkinningCompute.InputVertex[] GetSkinningData()
    {
        return skinningData;
    }

    private void SetSkinningData(BatchSkinningCompute.InputVertex[] a)
    {
        skinningData = a;
    }

    private uint GetLinkCount()
    {
        return linkCount;
    }

    private void SetLinkCount(uint a)
    {
        linkCount = a;
    }

    private uint GetVertexCount()
    {
        return vertexCount;
    }

    private void SetVertexCount(uint a)
    {
        vertexCount = a;
    }

    private void ComputeLinkNormal(uint a)
    {
        uint num = links[a].faceIndex * 3;
        uint num2 = GetSkeleton().GetIndices()[num];
        uint num3 = GetSkeleton().GetIndices()[num + 1];
        uint num4 = GetSkeleton().GetIndices()[num + 2];
        // The link's vertex is placed first and the other two follow in triangle order, so every
        // corner yields the same winding and the same normal direction.
        if (links[a].vertexIndex == num2)
        {
            ComputeFaceNormal(links[a].vertexIndex, num3, num4, a);
        }
        else if (links[a].vertexIndex == num3)
        {
            ComputeFaceNormal(links[a].vertexIndex, num4, num2, a);
        }
        else if (links[a].vertexIndex == num4)
        {
            ComputeFaceNormal(links[a].vertexIndex, num2, num3, a);
        }
    }

    private void ComputeVertexNormal(uint a)
    {
        // calculate average of all connected triangles
        uint num = ((a <= 0) ? 0u : linkEnds[a - 1]);
        vertexNormals[(int)a] = Vector3.Zero;
        for (uint num2 = num; num2 < linkEnds[(int)a]; num2++)
        {
            vertexNormals[(int)a] += linkNormals[num2];
        }

        // A vertex with no links divides zero by zero here, which yields NaN components.
        vertexNormals[(int)a] /= linkEnds[(int)a] - num;
        // Averaging first does not change the direction, because the sum is normalized anyway.
        vertexNormals[(int)a].Normalize();
    }

    public void Dispose()
    {
        skinningBuffer.Dispose();
    }

    public BatchSkinningCompute.InputVertex[] GetSkinnedBones()
    {
        return GetSkinningData();
    }

    /// <summary>
    /// Updates the local skeleton to match the expected shape of the specified character appearance.
    /// </summary>
    public void ApplyAppearance(ActorAppearance a)
    {
        if (a != null)
        {
            shapeApplier.Apply(a);
            _ = a.Height;
        }
        else
        {
            _ = character.DefaultHeight;
        }

        // The shape applier must run before this copy, so the skeleton receives the new
        // proportions.
        GetSkeleton().GetCharacter().CopyProportionsFromPartiallyCompatibleCharacter(character);
        // Vertices must be updated before normals, since face normals read the freshly written
        // positions.
        UpdateVertices();
        UpdateNormals();
        // Discard replaces the whole GPU buffer, so the CPU array must be fully updated first.
        skinningBuffer.SetData(GetSkinningData(), 0, 0, 0, SetDataOptions.Discard);
    }

    private void UpdateVertices()
    {
        int fromInclusive = 0;
        int toExclusive = vertexData.Length;
        Parallel.For(fromInclusive, toExclusive, UpdateVertexAt);
    }

    private void UpdateVertex(int a)
    {
        BodyShapeApplier.SkinnedVertex vertex = shapeApplier.SampleVertex(a);
        var value = new Vector4(vertex.Position, 1f);
        Vector3 normal = vertex.Normal;

        // Transform to the output coordinate system
        value = Vector4.Transform(value, shapeApplier.GetPoseTransform());
        // W is reset to 1 after the transform, so a projective pose matrix cannot leave a scaled
        // position.
        value.W = 1f;
        GetSkinningData()[a].Neighbours = value;
        GetSkinningData()[a].Weights = normal;
    }

    private void UpdateNormals()
    {
        // Every link normal must be finished before the vertex pass starts, because each vertex
        // averages over several links; the two separate Parallel.For calls enforce this order.
        Parallel.For(0L, GetLinkCount(), ComputeLinkNormalAt);
        Parallel.For(0L, GetVertexCount(), (a) =>
        {
            ComputeVertexNormal((uint)a);
        });

        // This pass overwrites the per-vertex normals that UpdateVertex copied from the shape
        // applier.
        for (var num = 0; num < GetVertexCount(); num++)
        {
            GetSkinningData()[num].Weights = vertexNormals[num];
        }
    }

    private void ComputeFaceNormal(uint a, uint c, uint e, uint h)
    {
        var a2 = ToVector3(GetSkinningData()[a].Neighbours);
        var a3 = ToVector3(GetSkinningData()[c].Neighbours);
        var a4 = ToVector3(GetSkinningData()[e].Neighbours);

        Vector3 vector = a2 - a3;
        Vector3 vector2 = a2 - a4;
        // The normal is the cross product of the edges from the first corner to the second and
        // third; swapping c and e would flip its direction.
        linkNormals[h] = Vector3.Cross(vector, vector2);
        linkNormals[h].Normalize();
    }

    private Vector3 ToVector3(Vector4 a)
    {
        return new Vector3(a.X, a.Y, a.Z);
    }

    private void UpdateVertexAt(int a)
    {
        // Perform parallel operations on each vertex in the loop
        UpdateVertex(a);
    }

    private void ComputeLinkNormalAt(long a)
    {
        // Perform parallel operations on each triangle normal in the loop
        ComputeLinkNormal((uint)a);
    }
}
