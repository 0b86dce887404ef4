using evveTix.CharacterAnimation;
using evveTix.EulerAngles;
using SharpDX.Toolkit.Graphics;
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Builds a triangle list of Count*3 vertices from indexed position, normal and texture sources.
/// </summary>
internal sealed class MeshBuilder : XmlMeshBase
{
	public override string GetElementName()
	{
		return ResourceStrings4.GetString(-194544414);
	}

	public IList<int> GetIndexList()
	{
		// The index list is laid out source-major: all corners for source 0, then for source 1,
		// and so on.
		return weights[0].Items;
	}

	protected override int GetInfluenceCount()
	{
		return GetNodes().Count * 3 * Count;
	}

	int LookupIndex(int vertex, int corner)
	{
		var ind = weights[0].Items;
		// With 3 sources, corner 5 of source 1 reads entry 5*3+1 = 16.
		var index = ind[corner * GetNodes().Count + vertex];
		return index;
	}

	void BindWeights(int[][] a, float[][] c)
	{
		BoneIndices = new int[Vertices.Length][];
		BoneWeights = new float[Vertices.Length][];
		for (int i = 0; i < Vertices.Length; i++)
		{
			// Weights follow the position source's index, so vertices sharing a position share
			// bone weights.
			var index = LookupIndex(Index, i);
			BoneIndices[i] = a[index];
			BoneWeights[i] = c[index];
		}
	}

	public override void Bind(SceneNode3 a)
	{
		BindWeights(a.shading.SegmentIndices, a.shading.SegmentWeights);

		for (int i = 0; i < Vertices.Length; i++)
		{
			int[] nodeIndices = BoneIndices[i];
			float[] nodeWeights = BoneWeights[i];
			XmlMeshBase.BlendVertex(a, ref Vertices[i], nodeIndices, nodeWeights);
		}
	}

	void EnsureDefaultWeights()
	{
		if (BoneIndices == null)
		{
			BoneIndices = new int[Vertices.Length][];
			BoneWeights = new float[Vertices.Length][];
			for (int i = 0; i < Vertices.Length; i++)
			{
				var index = LookupIndex(Index, i);
				// Without skin data, every vertex is bound fully to bone 0 with weight 1.
				BoneIndices[i] = new int[] { 0 };
				BoneWeights[i] = new float[] { 1 };
			}
		}
	}

	public override void Prepare()
	{
		EnsureDefaultWeights();
	}

	public override void Build(IList<BoneInfo> bones, IList<MeshData> mesh)
	{
		// Vertices are reallocated on every build, so earlier values and bound weights no longer
		// match this array.
		Vertices = new SharpDX.Toolkit.Graphics.VertexPositionNormalTexture[Count * 3];

		MarkerEntry p = default;
		foreach (var pa in GetNodes())
		{
			if (pa.GetName() == ResourceStrings4.GetString(-194545223))
			{
				p = pa;
				Index = p.GetIndex();
				var r = MeshData.FindByCategory(mesh, p.GetLabel());
				Positions = r.Positions;
				Normals = r.Normals;
				TexCoords = r.TexCoords;
				for (int i = 0; i < Count * 3; i++)
				{
					var index = LookupIndex(p.GetIndex(), i);
					// Stored mesh data may leave out a channel, and any channel left out keeps its
					// default value.
					if (r.Positions != null)
						Vertices[i].Position = r.Positions[index];
					if (r.Normals != null)
						Vertices[i].Normal = r.Normals[index];
					if (r.TexCoords != null)
						Vertices[i].TextureCoordinate = r.TexCoords[index];
				}
			}
			else if (pa.GetName() == ResourceStrings4.GetString(-194545226))
			{
				p = pa;
				var r = BoneInfo.Load2(bones, p.GetLabel());
				Positions = r.GetFloatArray().ToVector3Array();
				for (int i = 0; i < Count * 3; i++)
				{
					var index = LookupIndex(p.GetIndex(), i);
					Vertices[i].Position = Positions[index];
				}
			}
			else if (pa.GetName() == ResourceStrings4.GetString(-194545211))
			{
				p = pa;
				var r = BoneInfo.Load2(bones, p.GetLabel());
				Normals = r.GetFloatArray().ToVector3Array();
				for (int i = 0; i < Count * 3; i++)
				{
					var index = LookupIndex(p.GetIndex(), i);
					Vertices[i].Normal = Normals[index];
				}
			}
			else if (pa.GetName() == ResourceStrings4.GetString(-194545198))
			{
				p = pa;
				var r = BoneInfo.Load2(bones, p.GetLabel());
				TexCoords = r.GetFloatArray().ToVector2Array();
				for (int i = 0; i < Count * 3; i++)
				{
					var index = LookupIndex(p.GetIndex(), i);
					Vertices[i].TextureCoordinate = TexCoords[index];
				}
			}
		}
	}

	public MeshBuilder(System.Xml.XmlReader reader)
		: base(reader)
	{
	}
}
