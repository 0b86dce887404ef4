/*
 * Turns grids of 2D points into line-list vertex pairs, all colored blue, with positions passed
 * through the inherited ToClipSpace. BuildGridVertices pairs each cell's center with that cell's
 * point. BuildLinkedVertices pairs each point with the same-index point of an earlier set.
 * BuildLayerVertices uses the grid form for layer 0 and the linked form for each later layer, then
 * stacks the layers. Both builders convert copies, so the caller's arrays stay unchanged.
 */
using SharpDX;
using SharpDX.Toolkit.Graphics;

public sealed class GridVertexBuilder : OutlineBuilder2
{
	public SharpDX.Toolkit.Graphics.VertexPositionColor[] BuildGridVertices(Vector2[] points, int columns, int rows)
	{
		// The input must hold at least columns * rows points; only that many are copied and
		// converted.
		Vector2[] targets = new Vector2[columns * rows];
		for (int i = 0; i < columns * rows; i++)
		{
			targets[i] = points[i];
		}
		VertexPositionColor[] vertices = new VertexPositionColor[columns * rows * 2];
		for (int x = 0; x < columns; x++)
		{
			for (int y = 0; y < rows; y++)
			{
				// Normalized cell center: with columns = 4, rows = 2, x = 1, y = 0, this gives
				// (0.375, 0.25).
				Vector2 center = new Vector2((x + 0.5f) / columns, (y + 0.5f) / rows);
				center = ToClipSpace(center);
				targets[x + y * columns] = ToClipSpace(targets[x + y * columns]);
				// Cell x + columns * y owns vertices 2i and 2i + 1; the center comes first and the
				// point second. For x = 1, y = 0, columns = 4 these are vertices 2 and 3.
				vertices[(x + columns * y) * 2] = new VertexPositionColor(new Vector3(center.X, center.Y, 0f), SharpDX.Color.Blue);
				vertices[(x + columns * y) * 2 + 1] = new VertexPositionColor(new Vector3(targets[x + y * columns].X, targets[x + y * columns].Y, 0f), SharpDX.Color.Blue);
			}
		}
		return vertices;
	}

	public SharpDX.Toolkit.Graphics.VertexPositionColor[] BuildLinkedVertices(Vector2[] previous, Vector2[] current, int width, int height)
	{
		Vector2[] from = new Vector2[width * height];
		Vector2[] to = new Vector2[width * height];
		for (int i = 0; i < width * height; i++)
		{
			from[i] = previous[i];
			to[i] = current[i];
		}
		VertexPositionColor[] vertices = new VertexPositionColor[width * height * 2];
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				// BuildLayerVertices passes width = rows and height = columns, so this index is x
				// * columns + y and visits each index below width * height once.
				from[x * height + y] = ToClipSpace(from[x * height + y]);
				to[x * height + y] = ToClipSpace(to[x * height + y]);
				// The current point comes first and the previous point second in each pair.
				vertices[(x * height + y) * 2] = new VertexPositionColor(new Vector3(to[x * height + y].X, to[x * height + y].Y, 0f), SharpDX.Color.Blue);
				vertices[(x * height + y) * 2 + 1] = new VertexPositionColor(new Vector3(from[x * height + y].X, from[x * height + y].Y, 0f), SharpDX.Color.Blue);
			}
		}
		return vertices;
	}

	public SharpDX.Toolkit.Graphics.VertexPositionColor[] BuildLayerVertices(Vector4[] points, int columns, int rows, int layers)
	{
		// The layout is layer-major: each layer fills a block of columns * rows * 2 vertices.
		VertexPositionColor[] result = new VertexPositionColor[columns * rows * 2 * layers];
		VertexPositionColor[] layerVertices = new VertexPositionColor[columns * rows * 2];
		Vector2[] previous = new Vector2[columns * rows];
		Vector2[] current = new Vector2[columns * rows];
		for (int layer = 0; layer < layers; layer++)
		{
			if (layer == 0)
			{
				for (int i = 0; i < columns * rows; i++)
				{
					// Only X and Y of each Vector4 are read.
					previous[i].X = points[layer * columns * rows + i].X;
					previous[i].Y = points[layer * columns * rows + i].Y;
				}
				// Passes columns and rows in the row-major order BuildGridVertices expects.
				layerVertices = BuildGridVertices(previous, columns, rows);
			}
			else
			{
				for (int i = 0; i < columns * rows; i++)
				{
					previous[i].X = points[(layer - 1) * columns * rows + i].X;
					previous[i].Y = points[(layer - 1) * columns * rows + i].Y;
					current[i].X = points[layer * columns * rows + i].X;
					current[i].Y = points[layer * columns * rows + i].Y;
				}
				// Reusing previous and current across layers works because both builders copy
				// their inputs before converting.
				layerVertices = BuildLinkedVertices(previous, current, rows, columns);
			}
			for (int i = 0; i < columns * rows * 2; i++)
			{
				// With columns = 3, rows = 2, layer 1's block starts at vertex 12.
				result[layer * columns * rows * 2 + i] = layerVertices[i];
			}
		}
		return result;
	}
}
