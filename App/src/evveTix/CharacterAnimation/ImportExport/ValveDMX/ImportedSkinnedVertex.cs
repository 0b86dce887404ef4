/*
 * Vertex layout for imported skinned meshes: position, normal, texture coordinate, four blend
 * indices and four blend weights, with a matching SharpDX vertex-element description.
 */
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Toolkit.Graphics;
using System.Runtime.InteropServices;

namespace evveTix.CharacterAnimation.ImportExport.ValveDMX
{
    public struct ImportedSkinnedVertex
    {
        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(ImportedSkinnedVertex)); } }

        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;
        public Vector4 BlendIndices;
        public Vector4 BlendWeight;

        /// <summary>
        /// Byte offsets follow the field order: 12-byte Vector3s at 0 and 12, an 8-byte Vector2 at
        /// 24, and 16-byte Vector4s at 32 and 48, for 64 bytes in all.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            VertexElement.Position<Vector3>(0, 0),
            VertexElement.Normal<Vector3>(0, 12),
            VertexElement.TextureCoordinate<Vector2>(0, 24),
            VertexElement.BlendIndices<Vector4>(0, 32),
            new VertexElement("BLENDWEIGHT", 0, Format.R32G32B32A32_Float, 48),
        };
    }
}
