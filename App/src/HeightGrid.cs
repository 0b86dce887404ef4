using System;
using System.IO;
using System.Runtime.CompilerServices;

/// <summary>
/// Holds a grid of depth values together with their base values.
/// </summary>
internal sealed class HeightGrid
{
    public readonly int Width;
    public readonly int Height;
    public readonly double FieldOfViewX;
    public readonly double FieldOfViewY;
    public readonly short[] Heights;
    public readonly short[] BaseHeights;
    private readonly double scaleX;
    private readonly double scaleY;

    /// <summary>
    /// Initializes a new instance of the <see cref="HeightGrid" /> class.
    /// </summary>
    public HeightGrid(int width, int height, double fieldOfViewX, double fieldOfViewY)
    {
        if (width < 1)
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194520805));
        if (height < 1)
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194520810));

        Width = width;
        Height = height;
        FieldOfViewX = fieldOfViewX;
        FieldOfViewY = fieldOfViewY;
        Heights = new short[width * height];
        BaseHeights = new short[Heights.Length];
        // Metres per cell at unit depth: tan(fov/2) * 2 / width, e.g. 90 degrees over 320 cells
        // gives 2/320 = 0.00625.
        scaleX = Math.Tan(Math.PI * fieldOfViewX / 360d) * 2d / width;
        scaleY = Math.Tan(Math.PI * fieldOfViewY / 360d) * 2d / height;
    }

    /// <summary>
    /// Creates an empty grid of half the size of the provided grid.
    /// </summary>
    public static HeightGrid CreateHalved(HeightGrid grid)
    {
        if (grid == null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194520799));

        // Integer halving drops an odd last row or column; a width or height of 1 halves to 0,
        // which the constructor rejects.
        return new HeightGrid(grid.Width / 2, grid.Height / 2, grid.FieldOfViewX, grid.FieldOfViewY);
    }

    /// <summary>
    /// Gets the point of a cell in meters.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public zalleLixMath.Vector3d GetPoint(int x, int y)
    {
        // Cells outside the grid yield the zero vector instead of throwing.
        if (x < 0 || x >= Width || y < 0 || y >= Height)
            return default(zalleLixMath.Vector3d);

        short height = Heights[x + y * Width];
        zalleLixMath.Vector3d point = default(zalleLixMath.Vector3d);
        // Heights are stored in millimetres; Load makes them zero or negative, so Z is never
        // positive after loading.
        point.Z = height / 1000d;
        // X is mirrored relative to Y; with negative Z, columns right of centre give positive X.
        point.X = -point.Z * (x - Width / 2) * scaleX;
        point.Y = point.Z * (y - Height / 2) * scaleY;
        return point;
    }

    /// <summary>
    /// Gets the direction of the ray through a cell.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public zalleLixMath.Vector3d GetRayDirection(int x, int y)
    {
        double offsetX = x - Width / 2;
        return new zalleLixMath.Vector3d(offsetX * scaleX, -(y - Height / 2) * scaleY, -1d);
    }

    /// <summary>
    /// Gets the points of the provided cells.
    /// </summary>
    public zalleLixMath.Vector3d[] GetPoints(zalleLixMath.Point2d[] cells)
    {
        var points = new zalleLixMath.Vector3d[cells.Length];
        for (int i = 0; i < cells.Length; i++)
        {
            zalleLixMath.Point2d cell = cells[i];
            points[i] = GetPoint(cell.X, cell.Y);
        }

        return points;
    }

    /// <summary>
    /// Gets the point of a cell by its index.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public zalleLixMath.Vector3d GetPoint(int index)
    {
        // Index is row-major: index = x + y * Width.
        return GetPoint(index % Width, index / Width);
    }

    /// <summary>
    /// Projects a point onto the grid.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public zalleLixMath.Vector2d ToGridCoordinates(zalleLixMath.Vector3d point)
    {
        // Inverts GetPoint; a depth of zero cannot be projected and maps to grid coordinates (0,
        // 0).
        if (Math.Abs(point.Z) > double.Epsilon)
            return new zalleLixMath.Vector2d(point.X / (scaleX * -point.Z) + Width / 2, point.Y / (scaleY * point.Z) + Height / 2);

        return zalleLixMath.Vector2d.Zero;
    }

    /// <summary>
    /// Copies the current heights to the base heights.
    /// </summary>
    public void ResetBaseHeights()
    {
        // Takes the current frame as the new reference for HasSmallDeviation.
        Array.Copy(Heights, BaseHeights, Heights.Length);
    }

    /// <summary>
    /// Returns <c>true</c> for cells outside the grid, otherwise whether the cell deviates little.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsOutOfBounds(int x, int y)
    {
        if (x < 0 || x >= Width || y < 0 || y >= Height)
            return true;

        // Out-of-grid cells are reported as true, the same as cells close to their base.
        return HasSmallDeviation(x + y * Width);
    }

    /// <summary>
    /// Tests whether a cell is empty or close to its base height.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool HasSmallDeviation(int index)
    {
        short height = Heights[index];
        short baseHeight = BaseHeights[index];
        // Empty cells count as small; otherwise the limit is under 250 units, i.e. 25 cm in
        // millimetres.
        return height == 0 || Math.Abs(height - baseHeight) < 250;
    }

    /// <summary>
    /// Writes the grid.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        // Format marker -2 is checked first by Load; the layout is marker, size, fields of view,
        // then all heights and all base heights as Int16.
        writer.Write(-2);
        writer.Write(Width);
        writer.Write(Height);
        writer.Write(FieldOfViewX);
        writer.Write(FieldOfViewY);
        for (int i = 0; i < Heights.Length; i++)
            writer.Write(Heights[i]);
        for (int i = 0; i < BaseHeights.Length; i++)
            writer.Write(BaseHeights[i]);
    }

    /// <summary>
    /// Reads a grid.
    /// </summary>
    public static HeightGrid Load(BinaryReader reader)
    {
        // Any other leading value is rejected before sizes are trusted.
        if (reader.ReadInt32() != -2)
            throw new FileFormatException();

        int width = reader.ReadInt32();
        int height = reader.ReadInt32();
        double fieldOfViewX = reader.ReadDouble();
        double fieldOfViewY = reader.ReadDouble();
        var grid = new HeightGrid(width, height, fieldOfViewX, fieldOfViewY);
        for (int i = 0; i < grid.Heights.Length; i++)
        {
            short value = reader.ReadInt16();
            // Positive stored values are negated so every loaded height is zero or negative;
            // -32768 stays as is.
            if (value > 0)
                value = (short)(-value);
            grid.Heights[i] = value;
        }

        for (int i = 0; i < grid.BaseHeights.Length; i++)
        {
            short value = reader.ReadInt16();
            if (value > 0)
                value = (short)(-value);
            grid.BaseHeights[i] = value;
        }

        return grid;
    }

    /// <summary>
    /// Creates a grid of half the size with averaged values.
    /// </summary>
    public HeightGrid Coarsen()
    {
        // The source must be at least 2x2 or CreateHalved throws.
        var halved = CreateHalved(this);
        AverageInto(halved);
        return halved;
    }

    /// <summary>
    /// Averages each 2x2 block of non-empty cells into the provided grid.
    /// </summary>
    public void AverageInto(HeightGrid target)
    {
        int index = 0;
        for (int y = 0; y < target.Height; y++)
        {
            for (int x = 0; x < target.Width; x++)
            {
                // Sums are int so four short values cannot overflow before averaging.
                int heightSum = 0;
                int heightCount = 0;
                int baseSum = 0;
                int baseCount = 0;
                for (int dy = 0; dy < 2; dy++)
                {
                    for (int dx = 0; dx < 2; dx++)
                    {
                        // Each target cell reads the 2x2 block at (2x, 2y); an odd last column or
                        // row of the source is never read.
                        int source = x * 2 + dx + (y * 2 + dy) * Width;
                        short height = Heights[source];
                        // Zero marks an empty cell and is left out, so a block with heights 0,
                        // -1000, -1000, -1000 averages to -1000, not -750.
                        if (height != 0)
                        {
                            heightSum += height;
                            heightCount++;
                        }

                        short baseHeight = BaseHeights[source];
                        if (baseHeight != 0)
                        {
                            baseSum += baseHeight;
                            baseCount++;
                        }
                    }
                }

                // A block with no non-empty values stays empty (0); integer division truncates
                // toward zero.
                target.Heights[index] = heightCount > 0 ? (short)(heightSum / heightCount) : (short)0;
                target.BaseHeights[index] = baseCount > 0 ? (short)(baseSum / baseCount) : (short)0;
                index++;
            }
        }
    }
}
