/*
 * Builds a skinned mesh from polygon data read from XML. Build fills a per-polygon array of corner
 * vertices from each input entry. Bind looks up bone indices and weights for each corner and
 * blends the vertices against a scene node. Prepare fan-triangulates the polygons into flat
 * vertex, bone-index and bone-weight arrays. Corner data is resolved through one interleaved index
 * list holding one index per input entry for each corner. Build must run before Bind and Prepare,
 * which rely on its polygon arrays and on the Index it records.
 */
using System.Collections.Generic;
using SharpDX;
using SharpDX.Toolkit.Graphics;

internal sealed class SkinnedMeshBuilder : XmlMeshBase
{
    private VertexPositionNormalTexture[][] polygonVertices;
    /// <summary>
    /// For each polygon and corner, these hold the bone index and weight arrays that Prepare copies
    /// out.
    /// </summary>
    private int[][][] globalVertexIndices;
    private float[][][] globalVertexWeights;

    public override string GetElementName()
    {
        return ResourceStrings4.GetString(-194544398);
    }

    public IList<int> GetPolygonCounts()
    {
        return channels[0].Values;
    }

    public IList<int> GetSubsetCounts()
    {
        return weights[0].Items;
    }

    /// <summary>
    /// Length of the interleaved index list: the corners over all polygons times the input entries.
    /// Example: two triangles with three inputs give 6*3 = 18.
    /// </summary>
    protected override int GetInfluenceCount()
    {
        int numVertices = 0;

        for (int i = 0; i < Count; i++)
            numVertices += GetPolygonCounts()[i];

        return numVertices * GetNodes().Count;
    }

    private int GetVertexIndex(int element, int vertex)
    {
        IList<int> vertexIndices = weights[0].Items;
        // A corner's block starts at vertex*inputs, and element picks the input within it.
        // Example: with three inputs, corner 2 and element 1 read position 7.
        int index = vertex * GetNodes().Count + element;
        int vertexIndex = vertexIndices[index];
        return vertexIndex;
    }

    public override void Build(IList<BoneInfo> bones, IList<MeshData> meshes)
    {
        polygonVertices = new VertexPositionNormalTexture[Count][];

        for (int i = 0; i < Count; i++)
        {
            polygonVertices[i] = new VertexPositionNormalTexture[GetPolygonCounts()[i]];
        }

        foreach (MarkerEntry entry in GetNodes())
        {
            // This entry takes its data from the MeshData with the matching label and records its
            // offset in Index for skinning. Any of the three attributes may be null and is then
            // skipped.
            if (entry.GetName() == ResourceStrings4.GetString(-194545223))
            {
                Index = entry.GetIndex();
                MeshData mesh = MeshData.FindByCategory(meshes, entry.GetLabel());
                Positions = mesh.Positions;
                Normals = mesh.Normals;
                TexCoords = mesh.TexCoords;

                // The corner counter runs across all polygons to match the layout of the
                // interleaved index list.
                int vertex = 0;
                for (int f = 0; f < Count; f++)
                {
                    for (int v = 0; v < GetPolygonCounts()[f]; v++)
                    {
                        int i = GetVertexIndex(entry.GetIndex(), vertex);

                        if (Positions != null)
                            polygonVertices[f][v].Position = Positions[i];
                        if (Normals != null)
                            polygonVertices[f][v].Normal = Normals[i];
                        if (TexCoords != null)
                            polygonVertices[f][v].TextureCoordinate = TexCoords[i];

                        vertex++;
                    }
                }
            }
            else if (entry.GetName() == ResourceStrings4.GetString(-194545226))
            {
                // Each remaining kind of entry loads one attribute from a bone info's float array
                // and overwrites that attribute on every corner.
                BoneInfo info = BoneInfo.Load2(bones, entry.GetLabel());
                Positions = info.GetFloatArray().ToVector3Array();

                int vertex = 0;
                for (int f = 0; f < Count; f++)
                {
                    for (int v = 0; v < GetPolygonCounts()[f]; v++)
                    {
                        int i = GetVertexIndex(entry.GetIndex(), vertex);
                        polygonVertices[f][v].Position = Positions[i];
                        vertex++;
                    }
                }
            }
            else if (entry.GetName() == ResourceStrings4.GetString(-194545211))
            {
                BoneInfo info = BoneInfo.Load2(bones, entry.GetLabel());
                Normals = info.GetFloatArray().ToVector3Array();

                int vertex = 0;
                for (int f = 0; f < Count; f++)
                {
                    for (int v = 0; v < GetPolygonCounts()[f]; v++)
                    {
                        int i = GetVertexIndex(entry.GetIndex(), vertex);
                        polygonVertices[f][v].Normal = Normals[i];
                        vertex++;
                    }
                }
            }
            else if (entry.GetName() == ResourceStrings4.GetString(-194545198))
            {
                BoneInfo info = BoneInfo.Load2(bones, entry.GetLabel());
                TexCoords = info.GetFloatArray().ToVector2Array();

                int vertex = 0;
                for (int f = 0; f < Count; f++)
                {
                    for (int v = 0; v < GetPolygonCounts()[f]; v++)
                    {
                        int i = GetVertexIndex(entry.GetIndex(), vertex);
                        polygonVertices[f][v].TextureCoordinate = TexCoords[i];
                        vertex++;
                    }
                }
            }
        }
    }

    private void SetVertexInfluences(int[][] vertexIndices, float[][] vertexWeights)
    {
        // Rebuilt on every call, so influences from an earlier Bind are replaced.
        globalVertexIndices = new int[polygonVertices.Length][][];
        globalVertexWeights = new float[polygonVertices.Length][][];

        int triangle = 0;

        for (int i = 0; i < polygonVertices.Length; i++)
        {
            globalVertexIndices[i] = new int[polygonVertices[i].Length][];
            globalVertexWeights[i] = new float[polygonVertices[i].Length][];

            for (int j = 0; j < polygonVertices[i].Length; j++)
            {
                // The corner's index for the Index input selects that vertex's influence arrays
                // from the node's shading data.
                int vertexIndex = GetVertexIndex(Index, triangle);
                triangle++;

                globalVertexIndices[i][j] = vertexIndices[vertexIndex];
                globalVertexWeights[i][j] = vertexWeights[vertexIndex];
            }
        }
    }

    private void EnsureVertexInfluences()
    {
        // Runs only when Bind has not filled the influences. Each corner then gets one influence
        // with the default bone index 0 and weight 1.
        if (globalVertexIndices == null)
        {
            globalVertexIndices = new int[polygonVertices.Length][][];
            globalVertexWeights = new float[polygonVertices.Length][][];

            int triangle = 0;

            for (int i = 0; i < polygonVertices.Length; i++)
            {
                globalVertexIndices[i] = new int[polygonVertices[i].Length][];
                globalVertexWeights[i] = new float[polygonVertices[i].Length][];

                for (int j = 0; j < polygonVertices[i].Length; j++)
                {
                    GetVertexIndex(Index, triangle);
                    triangle++;

                    globalVertexIndices[i][j] = new int[1];
                    globalVertexWeights[i][j] = new float[] {1};
                }
            }
        }
    }

    public override void Bind(SceneNode3 node)
    {
        SetVertexInfluences(node.shading.SegmentIndices, node.shading.SegmentWeights);

        for (int i = 0; i < polygonVertices.Length; i++)
        {
            for (int j = 0; j < polygonVertices[i].Length; j++)
            {
                int[] boneIndices = globalVertexIndices[i][j];
                float[] boneWeights = globalVertexWeights[i][j];

                // Blends each corner in place, so a later Prepare copies the blended vertices.
                BlendVertex(node, ref polygonVertices[i][j], boneIndices, boneWeights);
            }
        }
    }

    public override void Prepare()
    {
        EnsureVertexInfluences();

        int numTriangles = 0;
        for (int i = 0; i < polygonVertices.Length; i++)
            numTriangles += polygonVertices[i].Length - 2;

        Vertices = new VertexPositionNormalTexture[numTriangles * 3];
        BoneIndices = new int[Vertices.Length][];
        BoneWeights = new float[Vertices.Length][];

        int count = 0;

        // Fan triangulation around corner 0: a quad with corners 0..3 becomes (0,1,2) and (0,2,3),
        // with tStart and tEnd advancing together.
        for (int i = 0; i < polygonVertices.Length; i++)
        {
            int tStart = 1;
            int tEnd = 2;

            for (int x = 0; x < polygonVertices[i].Length - 2; x++)
            {
                // Each output vertex refers to the same influence arrays as its source corner,
                // since the array references are assigned.
                BoneIndices[count] = globalVertexIndices[i][0];
                BoneWeights[count] = globalVertexWeights[i][0];
                Vertices[count++] = polygonVertices[i][0];

                BoneIndices[count] = globalVertexIndices[i][tStart];
                BoneWeights[count] = globalVertexWeights[i][tStart];
                Vertices[count++] = polygonVertices[i][tStart++];

                BoneIndices[count] = globalVertexIndices[i][tEnd];
                BoneWeights[count] = globalVertexWeights[i][tEnd];
                Vertices[count++] = polygonVertices[i][tEnd++];
            }
        }
    }

    public SkinnedMeshBuilder(System.Xml.XmlReader reader)
        : base(reader)
    {
    }
}
