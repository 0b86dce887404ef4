/*
 * Turns normalized screen points into blue marker outlines. ToClipSpace rewrites each point in
 * place into clip space, and the point is then expanded into 16 vertices around it at z = 0. Read
 * two at a time, the vertices form line segments. BuildBoxVertices draws four corner brackets and
 * BuildCrossVertices draws a full square with four inward ticks. Both use a stride of 16, so
 * vertex k of point i is stored at index i * 16 + k.
 */
using SharpDX;
using SharpDX.Toolkit.Graphics;

public class OutlineBuilder2
{
	/// <summary>
	/// Vertices per marker in both builders. Each marker is 8 segments of 2 vertices, and this is
	/// also the stride used to index the output arrays.
	/// </summary>
	private const int m_vertices_num = 16;

	/// <summary>
	/// The caller's array is overwritten with clip-space values, so calling this twice on the same
	/// array converts the points twice. An empty array returns an empty result, and a null array
	/// throws on Length. For example, point (0.5, 0.5) with size 0.1 becomes clip (0, 0), and its
	/// brackets reach out to ±0.1 on both axes.
	/// </summary>
	public VertexPositionColor[] BuildBoxVertices(Vector2[] jointPosScreen, float size)
	{
		//Convert to clip space
		for (int i = 0; i < jointPosScreen.Length; i++)
		{
			// Conversion has to happen before the offsets are added, so size is measured in clip
			// units (the full viewport is 2 units across) and not in screen fractions.
			jointPosScreen[i] = this.ToClipSpace(jointPosScreen[i]);
		}

		// Each point's 16 slots are filled in the loop below, so no slot keeps a default vertex.
		VertexPositionColor[] cross = new VertexPositionColor[m_vertices_num * jointPosScreen.Length];

		for (int i = 0; i < jointPosScreen.Length; i++)
		{
			// The pairs run around the outline as (0,1), (2,3), … (14,15): each pair covers the
			// outer half of a side, from ±0.5 * size to ±size. This leaves the middle half of
			// every side empty and draws only the corners.
			cross[(i * m_vertices_num) + 0] = new VertexPositionColor(new Vector3((size) + jointPosScreen[i].X, ((0.5f * size) + jointPosScreen[i].Y), 0.0f), Color.Blue);
			cross[(i * m_vertices_num) + 1] = new VertexPositionColor(new Vector3((size) + jointPosScreen[i].X, ((size) + jointPosScreen[i].Y), 0.0f), Color.Blue);
			cross[(i * m_vertices_num) + 2] = new VertexPositionColor(new Vector3((size) + jointPosScreen[i].X, ((size) + jointPosScreen[i].Y), 0.0f), Color.Blue);

			cross[(i * m_vertices_num) + 3] = new VertexPositionColor(new Vector3((0.5f * size) + jointPosScreen[i].X, ((size) + jointPosScreen[i].Y), 0.0f), Color.Blue);
			cross[(i * m_vertices_num) + 4] = new VertexPositionColor(new Vector3((-0.5f * size) + jointPosScreen[i].X, ((size) + jointPosScreen[i].Y), 0.0f), Color.Blue);
			cross[(i * m_vertices_num) + 5] = new VertexPositionColor(new Vector3((-1f * size) + jointPosScreen[i].X, ((size) + jointPosScreen[i].Y), 0.0f), Color.Blue);

			cross[(i * m_vertices_num) + 6] = new VertexPositionColor(new Vector3((-1f * size) + jointPosScreen[i].X, ((size) + jointPosScreen[i].Y), 0.0f), Color.Blue);
			cross[(i * m_vertices_num) + 7] = new VertexPositionColor(new Vector3((-1f * size) + jointPosScreen[i].X, (0.5f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);
			cross[(i * m_vertices_num) + 8] = new VertexPositionColor(new Vector3((-1f * size) + jointPosScreen[i].X, (-0.5f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);

			cross[(i * m_vertices_num) + 9] = new VertexPositionColor(new Vector3((-1f * size) + jointPosScreen[i].X, (-1f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);
			cross[(i * m_vertices_num) + 10] = new VertexPositionColor(new Vector3((-1f * size) + jointPosScreen[i].X, (-1f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);
			cross[(i * m_vertices_num) + 11] = new VertexPositionColor(new Vector3((-0.5f * size) + jointPosScreen[i].X, (-1f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);

			cross[(i * m_vertices_num) + 12] = new VertexPositionColor(new Vector3((0.5f * size) + jointPosScreen[i].X, (-1f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);
			cross[(i * m_vertices_num) + 13] = new VertexPositionColor(new Vector3((size) + jointPosScreen[i].X, (-1f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);
			cross[(i * m_vertices_num) + 14] = new VertexPositionColor(new Vector3((size) + jointPosScreen[i].X, (-1f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);

			cross[(i * m_vertices_num) + 15] = new VertexPositionColor(new Vector3((size) + jointPosScreen[i].X, (-0.5f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);
		}

		return cross;
	}
	/// <summary>
	/// Shares the in-place conversion and the 16-vertex stride with BuildBoxVertices, but draws a
	/// closed square of half-size `size` plus a tick from the middle of each side toward the
	/// centre. For example, with size 0.1 at clip (0, 0), the square's corners are at (±0.1, ±0.1)
	/// and the ticks stop 0.05 from the centre.
	/// </summary>
	public VertexPositionColor[] BuildCrossVertices(Vector2[] jointPosScreen, float size)
	{
		//Convert to clip space
		for (int i = 0; i < jointPosScreen.Length; i++)
		{
			jointPosScreen[i] = this.ToClipSpace(jointPosScreen[i]);
		}

		VertexPositionColor[] column = new VertexPositionColor[m_vertices_num * jointPosScreen.Length];

		for (int i = 0; i < jointPosScreen.Length; i++)
		{
			// Vertices 0–7 are four edges: top, left, bottom, right. Each edge repeats its start
			// corner so that every segment has its own pair.
			column[(i * m_vertices_num) + 0] = new VertexPositionColor(new Vector3((size) + jointPosScreen[i].X, ((size) + jointPosScreen[i].Y), 0.0f), Color.Blue);

			column[(i * m_vertices_num) + 1] = new VertexPositionColor(new Vector3((-1f * size) + jointPosScreen[i].X, ((size) + jointPosScreen[i].Y), 0.0f), Color.Blue);
			column[(i * m_vertices_num) + 2] = new VertexPositionColor(new Vector3((-1f * size) + jointPosScreen[i].X, ((size) + jointPosScreen[i].Y), 0.0f), Color.Blue);

			column[(i * m_vertices_num) + 3] = new VertexPositionColor(new Vector3((-1f * size) + jointPosScreen[i].X, (-1f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);
			column[(i * m_vertices_num) + 4] = new VertexPositionColor(new Vector3((-1f * size) + jointPosScreen[i].X, (-1f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);

			column[(i * m_vertices_num) + 5] = new VertexPositionColor(new Vector3((size) + jointPosScreen[i].X, (-1f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);
			column[(i * m_vertices_num) + 6] = new VertexPositionColor(new Vector3((size) + jointPosScreen[i].X, (-1f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);
			column[(i * m_vertices_num) + 7] = new VertexPositionColor(new Vector3((size) + jointPosScreen[i].X, (size) + jointPosScreen[i].Y, 0.0f), Color.Blue);

			// Vertices 8–15 are the ticks: top, left, bottom, right. Each runs from the side's
			// midpoint to half-way in, so the centre ±0.5 * size stays open.
			column[(i * m_vertices_num) + 8] = new VertexPositionColor(new Vector3((0f * size) + jointPosScreen[i].X, (0.5f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);
			column[(i * m_vertices_num) + 9] = new VertexPositionColor(new Vector3((0f * size) + jointPosScreen[i].X, (size) + jointPosScreen[i].Y, 0.0f), Color.Blue);

			column[(i * m_vertices_num) + 10] = new VertexPositionColor(new Vector3((-0.5f * size) + jointPosScreen[i].X, (0f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);
			column[(i * m_vertices_num) + 11] = new VertexPositionColor(new Vector3((-1f * size) + jointPosScreen[i].X, (0f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);

			column[(i * m_vertices_num) + 12] = new VertexPositionColor(new Vector3((0f * size) + jointPosScreen[i].X, (-0.5f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);
			column[(i * m_vertices_num) + 13] = new VertexPositionColor(new Vector3((0f * size) + jointPosScreen[i].X, (-1f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);

			column[(i * m_vertices_num) + 14] = new VertexPositionColor(new Vector3((0.5f * size) + jointPosScreen[i].X, (0f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);
			column[(i * m_vertices_num) + 15] = new VertexPositionColor(new Vector3((size) + jointPosScreen[i].X, (0f * size) + jointPosScreen[i].Y, 0.0f), Color.Blue);
		}

		return column;
	}


	/// <summary>
	/// Maps [0, 1] screen coordinates to [-1, 1] and flips Y, because screen Y grows downward and
	/// clip Y grows upward. For example, (0, 0) becomes (-1, 1), the top-left corner, and (1, 1)
	/// becomes (1, -1). Values outside [0, 1] fall outside the clip range.
	/// </summary>
	public Vector2 ToClipSpace(Vector2 point)
	{
		Vector2 ret = new Vector2()
		{
			X = (point.X * 2.0f) - 1.0f,
			Y = -((point.Y * 2.0f) - 1.0f)
		};
		return ret;
	}
}
