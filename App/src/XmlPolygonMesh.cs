/*
 * Turns a polygon mesh read from XML into flat triangle lists for drawing. Build runs first: it
 * sizes one vertex array per polygon and fills positions, normals and texture coordinates from
 * indexed sources. In each polygon's list in weights, every vertex takes one index per input node,
 * placed side by side. Bind then takes per-position bone indices and weights from a scene node and
 * blends the vertices in place; if Bind never ran, Prepare binds every vertex fully to bone 0.
 * Prepare finally fans each polygon into triangles, writing Vertices, BoneIndices and BoneWeights
 * in matching order.
 */
using System.Collections.Generic;
using SharpDX.Toolkit.Graphics;

// 由多边形组成的网格，多边形在绘制前被拆分为三角形
sealed class XmlPolygonMesh : XmlMeshBase
{
    // 每个多边形的顶点数据
    VertexPositionNormalTexture[][] _UnitVertices;

    // _UnitVertices对应的骨骼索引和权重
    int[][][] _UnitSkeletonIndices;
    /// <summary>
    /// Indexed as [polygon][vertex][influence], in step with _UnitSkeletonIndices; both stay null
    /// until Bind or Prepare fills them.
    /// </summary>
    float[][][] _UnitSkeletonWeights;

    public override string GetElementName()
    {
        return ResourceStrings4.GetString(-194543871);
    }

    /// <summary>
    /// Returns the same list object that Build reads, not a copy, so changes to it affect later
    /// builds.
    /// </summary>
    public IList<XmlIntListElement> GetParts()
    {
        return weights;
    }

    protected override int GetInfluenceCount()
    {
        return 0;
    }

    // 填充单元顶点数据
    public override void Build(IList<BoneInfo> bones, IList<MeshData> meshes)
    {
        _UnitVertices = new VertexPositionNormalTexture[Count][];
        for (int frameIndex = 0; frameIndex < Count; frameIndex++)
        {
            // 多边形顶点数 = 索引数 / 每个顶点的索引数
            _UnitVertices[frameIndex] = new VertexPositionNormalTexture[weights[frameIndex].Items.Count / GetNodes().Count];
        }

        // Nodes are matched by name. The first kind takes all three attributes from a MeshData
        // found by label, and the other kinds each load one attribute from a BoneInfo float array.
        // A later node overwrites whatever an earlier node wrote to the same attribute.
        foreach (MarkerEntry node in GetNodes())
        {
            if (node.GetName() == ResourceStrings4.GetString(-194545223))
            {
                // Recorded so that SetSkeletonIndicesAndWeights reads skin data through the same
                // position indices this node uses.
                Index = node.GetIndex();
                MeshData mesh = MeshData.FindByCategory(meshes, node.GetLabel());
                Positions = mesh.Positions;
                Normals = mesh.Normals;
                TexCoords = mesh.TexCoords;

                for (int frameIndex = 0; frameIndex < Count; frameIndex++)
                {
                    for (int vertexIndex = 0; vertexIndex < _UnitVertices[frameIndex].Length; vertexIndex++)
                    {
                        // Each vertex occupies GetNodes().Count consecutive items; for example,
                        // with 3 nodes, vertex 2 of the node at offset 1 reads item 7.
                        int position = weights[frameIndex].Items[vertexIndex * GetNodes().Count + node.GetIndex()];
                        // If the mesh lacks an attribute, that vertex field keeps its default
                        // value.
                        if (Positions != null)
                        {
                            _UnitVertices[frameIndex][vertexIndex].Position = Positions[position];
                        }
                        if (Normals != null)
                        {
                            _UnitVertices[frameIndex][vertexIndex].Normal = Normals[position];
                        }
                        if (TexCoords != null)
                        {
                            _UnitVertices[frameIndex][vertexIndex].TextureCoordinate = TexCoords[position];
                        }
                    }
                }
            }
            else if (node.GetName() == ResourceStrings4.GetString(-194545226))
            {
                BoneInfo source = BoneInfo.Load2(bones, node.GetLabel());
                Positions = source.GetFloatArray().ToVector3Array();
                for (int frameIndex = 0; frameIndex < Count; frameIndex++)
                {
                    for (int vertexIndex = 0; vertexIndex < _UnitVertices[frameIndex].Length; vertexIndex++)
                    {
                        int position = weights[frameIndex].Items[vertexIndex * GetNodes().Count + node.GetIndex()];
                        _UnitVertices[frameIndex][vertexIndex].Position = Positions[position];
                    }
                }
            }
            else if (node.GetName() == ResourceStrings4.GetString(-194545211))
            {
                BoneInfo source = BoneInfo.Load2(bones, node.GetLabel());
                Normals = source.GetFloatArray().ToVector3Array();
                for (int frameIndex = 0; frameIndex < Count; frameIndex++)
                {
                    for (int vertexIndex = 0; vertexIndex < _UnitVertices[frameIndex].Length; vertexIndex++)
                    {
                        int position = weights[frameIndex].Items[vertexIndex * GetNodes().Count + node.GetIndex()];
                        _UnitVertices[frameIndex][vertexIndex].Normal = Normals[position];
                    }
                }
            }
            else if (node.GetName() == ResourceStrings4.GetString(-194545198))
            {
                BoneInfo source = BoneInfo.Load2(bones, node.GetLabel());
                TexCoords = source.GetFloatArray().ToVector2Array();
                for (int frameIndex = 0; frameIndex < Count; frameIndex++)
                {
                    for (int vertexIndex = 0; vertexIndex < _UnitVertices[frameIndex].Length; vertexIndex++)
                    {
                        int position = weights[frameIndex].Items[vertexIndex * GetNodes().Count + node.GetIndex()];
                        _UnitVertices[frameIndex][vertexIndex].TextureCoordinate = TexCoords[position];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Skin data is stored per position index, so vertices that share a position get references to
    /// the same inner arrays, not copies.
    /// </summary>
    void SetSkeletonIndicesAndWeights(int[][] indices, float[][] skinWeights)
    {
        _UnitSkeletonIndices = new int[_UnitVertices.Length][][];
        _UnitSkeletonWeights = new float[_UnitVertices.Length][][];
        for (int i = 0; i < _UnitVertices.Length; i++)
        {
            _UnitSkeletonIndices[i] = new int[_UnitVertices[i].Length][];
            _UnitSkeletonWeights[i] = new float[_UnitVertices[i].Length][];
            for (int j = 0; j < _UnitVertices[i].Length; j++)
            {
                int position = weights[i].Items[j * GetNodes().Count + Index];
                _UnitSkeletonIndices[i][j] = indices[position];
                _UnitSkeletonWeights[i][j] = skinWeights[position];
            }
        }
    }

    // 没有蒙皮数据时，每个顶点都完全绑定到第一根骨骼
    void EnsureDefaultSkinning()
    {
        // Skipped when Bind has already set skinning. A new int[1] holds 0, so each vertex gets
        // bone 0 with weight 1.
        if (_UnitSkeletonIndices == null)
        {
            _UnitSkeletonIndices = new int[_UnitVertices.Length][][];
            _UnitSkeletonWeights = new float[_UnitVertices.Length][][];
            for (int i = 0; i < _UnitVertices.Length; i++)
            {
                _UnitSkeletonIndices[i] = new int[_UnitVertices[i].Length][];
                _UnitSkeletonWeights[i] = new float[_UnitVertices[i].Length][];
                for (int j = 0; j < _UnitVertices[i].Length; j++)
                {
                    _UnitSkeletonIndices[i][j] = new int[1];
                    _UnitSkeletonWeights[i][j] = new float[] { 1f };
                }
            }
        }
    }

    /// <summary>
    /// Needs Build to have run first. It replaces any earlier skinning and, through ref, blends
    /// each stored vertex struct in place inside the array.
    /// </summary>
    public override void Bind(SceneNode3 node)
    {
        SetSkeletonIndicesAndWeights(node.shading.SegmentIndices, node.shading.SegmentWeights);
        for (int i = 0; i < _UnitVertices.Length; i++)
        {
            for (int j = 0; j < _UnitVertices[i].Length; j++)
            {
                XmlMeshBase.BlendVertex(node, ref _UnitVertices[i][j], _UnitSkeletonIndices[i][j], _UnitSkeletonWeights[i][j]);
            }
        }
    }

    // 以扇形方式把每个多边形拆分为三角形
    public override void Prepare()
    {
        EnsureDefaultSkinning();

        int triangleCount = 0;
        for (int i = 0; i < _UnitVertices.Length; i++)
        {
            // A polygon with n vertices gives n - 2 triangles, so a quad gives 2 and a pentagon
            // gives 3.
            triangleCount += _UnitVertices[i].Length - 2;
        }

        Vertices = new VertexPositionNormalTexture[triangleCount * 3];
        BoneIndices = new int[Vertices.Length][];
        BoneWeights = new float[Vertices.Length][];

        int target = 0;
        for (int i = 0; i < _UnitVertices.Length; i++)
        {
            // second and third advance together, so a quad yields (0,1,2) and then (0,2,3), and
            // every triangle shares vertex 0.
            int second = 1;
            int third = 2;
            for (int k = 0; k < _UnitVertices[i].Length - 2; k++)
            {
                // Each output vertex gets references to its unit vertex's bone index and weight
                // arrays, not copies.
                BoneIndices[target] = _UnitSkeletonIndices[i][0];
                BoneWeights[target] = _UnitSkeletonWeights[i][0];
                Vertices[target++] = _UnitVertices[i][0];

                BoneIndices[target] = _UnitSkeletonIndices[i][second];
                BoneWeights[target] = _UnitSkeletonWeights[i][second];
                Vertices[target++] = _UnitVertices[i][second++];

                BoneIndices[target] = _UnitSkeletonIndices[i][third];
                BoneWeights[target] = _UnitSkeletonWeights[i][third];
                Vertices[target++] = _UnitVertices[i][third++];
            }
        }
    }

    /// <summary>
    /// The base class reads the XML. Bind and Prepare use _UnitVertices, which only Build
    /// allocates, so Build has to be called before them.
    /// </summary>
    public XmlPolygonMesh(System.Xml.XmlReader reader)
        : base(reader)
    {
    }
}
