/*
 * Flags height-grid cells whose 3×3 neighbourhood is mixed. Apply must run with a grid of the
 * mask's size before IsSet gives meaningful answers. Border cells are never written, so they keep
 * their initial false.
 */
using System;
using System.Runtime.CompilerServices;

internal sealed class SmoothingMask
{
    public readonly int width;

    public readonly int height;

    private readonly bool[] isblob;

    public SmoothingMask(int width, int height)
    {
        this.width = width;
        this.height = height;
        this.isblob = new bool[width * height];
    }

    public void Apply(HeightGrid grid)
    {
        if (grid == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194520772));
        }
        // The grid must match the mask's dimensions exactly, because the same flat index x +
        // y*width is used in both arrays.
        if (grid.Width != this.width)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194520777));
        }
        if (grid.Height != this.height)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194520740));
        }

        // Starting at 1 and stopping one short of each edge keeps every 3×3 neighbour inside the
        // grid.
        for (int y = 1; y < this.height - 1; y++)
        {
            for (int x = 1; x < this.width - 1; x++)
            {
                short level = grid.Heights[x + y * this.width];
                bool isvoid = grid.IsOutOfBounds(x, y);

                // Find amount of similar deep in cell
                int sm = 0;
                // The centre cell counts itself, so sm is always at least 1 and at most 9.
                for (int yy = -1; yy <= 1; yy++)
                {
                    for (int xx = -1; xx <= 1; xx++)
                    {
                        short levelOther = grid.Heights[x + xx + (y + yy) * this.width];
                        bool isvoidOther = grid.IsOutOfBounds(x + xx, y + yy);
                        // A neighbour counts as similar when its height is within 99 of the centre
                        // and it has the same out-of-bounds state.
                        if (Math.Abs(levelOther - level) < 100 && isvoid == isvoidOther)
                        {
                            sm++;
                        }
                    }
                }

                // Set only for nonzero heights with 2 to 7 similar cells: an isolated cell (sm=1)
                // and a fully uniform patch (sm=8 or 9) both stay false. Each Apply overwrites
                // every interior flag.
                this.isblob[x + y * this.width] = (level != 0) && (sm >= 2) && (sm <= 7);
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsSet(int x, int y)
    {
        // The flat index x + y*width is the same layout the grid uses. Coordinates are checked
        // only by the array bounds.
        return this.isblob[x + (y * this.width)];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsSet(int index)
    {
        return this.isblob[index];
    }
}
