using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Toolkit.Graphics;
namespace evveTix.SceneGraph {
	/// <summary>
	/// Vertex structure with a position, a normal, a color and a texture coordinate.
	/// </summary>
	public struct VertexPositionNormalColorTexture{
		public Vector3 Position;
		public Vector3 Normal;
		public Color Color;
		public Vector2 TextureCoordinate;
		public VertexPositionNormalColorTexture ( Vector3 position, Color color, Vector2 textureCoordinate )
		{
			Position = position;
			// This constructor takes no normal, so it starts as zero.
			Normal = Vector3.Zero;
			Color = color;
			TextureCoordinate = textureCoordinate;
		}

		/// <summary>
		/// Offsets are in bytes and must follow the field order and sizes: Position at 0, Normal at
		/// 12 (three floats), 4-byte Color at 24, and TextureCoordinate at 28, for a 36-byte
		/// stride.
		/// </summary>
		public static VertexElement[] VertexElements = new[] {
			VertexElement.PositionTransformed<Vector3> ( 0, 0 ),
			VertexElement.Normal<Vector3> ( 0, 12 ),
			VertexElement.Color<Color> ( 0, 24 ),
			VertexElement.TextureCoordinate<Vector2> ( 0, 28 )
		};

		/// <summary>
		/// Gets the size of this instance in bytes.
		/// </summary>
		/// <returns>the size</returns>
		public static int SizeInBytes {
			// This size should equal the 36-byte stride implied by the element offsets.
			get { return Marshal.SizeOf ( typeof ( VertexPositionNormalColorTexture ) ); }
		}
	}
}
