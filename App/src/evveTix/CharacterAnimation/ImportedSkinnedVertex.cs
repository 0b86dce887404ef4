/*
 * A skinned-mesh vertex carrying position, normal, texture coordinate and four blend indices and
 * weights, with its matching input layout and stride.
 */
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using SharpDX;
using SharpDX.Toolkit.Graphics;

namespace evveTix.CharacterAnimation{
    public struct ImportedSkinnedVertex
    {
        public Vector3 Position; 
        public Vector3 Normal; 
        public Vector2 TextureCoordinate; 
        public Vector4 BlendIndices; 
        public Vector4 BlendWeight;
        /// <summary>
        /// Byte offsets follow field order and sizes: position 0, normal 12, texture coordinate 24,
        /// indices 32, weights 48.
        /// </summary>
        public static VertexElement[] VertexElements = new[] { VertexElement.Position<Vector3>(0, 0), VertexElement.Normal<Vector3>(0, 12), VertexElement.TextureCoordinate<Vector2>(0, 24), VertexElement.BlendIndices<Vector4>(0, 32), new VertexElement("BLENDWEIGHT", 0, SharpDX.DXGI.Format.R32G32B32A32_Float, 48) };
        public static int SizeInBytes
        {
            get
            {
                return Marshal.SizeOf(typeof(ImportedSkinnedVertex));
            }
        }
    }
}
