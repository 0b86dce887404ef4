/*
 * Stores a sparse double matrix as a list of occupied cells plus two dictionaries keyed by cell.
 * One dictionary holds primary values; the other holds secondary values, which are kept only while
 * IsComplex() is true. The list keeps first-set order and feeds the compressed-column exports
 * GetRowIndices and GetCompressedPointers, while GetValues and GetFlaggedValues export the
 * dictionary contents. The single-index accessors throw, and CreateArray returns null.
 */
using System.Collections.Generic;

public sealed class SparseMatrix : ElementGrid<double>
{
    /// <summary>
    /// Expected stored-cell count. Every exported array is sized by it rather than by the number of
    /// cells actually set, so unused entries stay zero, and setting more cells than size makes the
    /// exports index past the end.
    /// </summary>
    int size;

    /// <summary>
    /// Occupied cells in first-set order, without duplicates, shared by primary and secondary
    /// values.
    /// </summary>
    List<CellIndex> cells;
    Dictionary<CellIndex, double> values;
    Dictionary<CellIndex, double> flaggedValues;

    public SparseMatrix(string name, int[] dimensions, int columnCount, int size)
        : base(name, dimensions, columnCount)
    {
        // cellType supplies the low byte of GetLayoutKey.
        cellType = 5;
        this.size = size;
        values = new Dictionary<CellIndex, double>();
        flaggedValues = new Dictionary<CellIndex, double>();
        cells = new List<CellIndex>();
    }

    public int GetSize()
    {
        return size;
    }

    public int[] GetRowIndices()
    {
        int[] rows = new int[size];

        int i = 0;
        foreach (CellIndex cell in cells)
            rows[i++] = cell.GetRow();

        return rows;
    }

    /// <summary>
    /// Builds the start offset of each column within the stored-cell order, plus a final entry
    /// equal to size, and assumes cells were added with non-decreasing columns. Example: three
    /// columns with cells (0,0), (2,0), (1,2) give columns [0,0,2] and offsets [0,2,2,3]; the empty
    /// column 1 shows as two equal offsets.
    /// </summary>
    public int[] GetCompressedPointers()
    {
        int[] ret;

        int[] boundaries = new int[GetColumnsCount() + 1];

        int[] columns = new int[size];

        int i = 0;
        foreach (CellIndex cell in cells)
            columns[i++] = cell.GetColumn();

        int v = 0;
        for (i = 0; i < boundaries.Length - 1; i++)
        {
            // Start offset of column i: the first stored cell whose column is at least i.
            while (v < cells.Count && columns[v] < i)
                v++;
            boundaries[i] = v;
        }
        boundaries[boundaries.Length - 1] = size;

        ret = boundaries;

        return ret;
    }

    public override double[] CreateArray(int actorNumber, int dataPack)
    {
        return null;
    }

    public override double GetElement(int row, int column)
    {
        // CellIndex overrides Equals and GetHashCode, so a freshly built key finds an existing
        // entry by row and column; cells never set read as 0.0.
        CellIndex si = new CellIndex(row, column);

        if (values.ContainsKey(si))
            return values[si];
        else
            return 0.0;
    }

    public override double GetElement(int row)
    {
        throw new System.ArgumentException(ResourceStrings4.GetString(-194557331));
    }

    public override void SetElement(double value, int row, int column)
    {
        CellIndex si = new CellIndex(row, column);

        // cells.Contains is a linear scan, and it stops a duplicate when the secondary setter has
        // already registered this cell.
        if (!cells.Contains(si))
            cells.Add(si);

        // Dictionary.Add throws ArgumentException if this cell already has a primary value, so
        // each cell can be set only once.
        values.Add(si, value);
    }

    public override void SetElement(double value, int row)
    {
        throw new System.ArgumentException(ResourceStrings4.GetString(-194557239));
    }

    public override double GetSecondaryElement(int row, int column)
    {
        // Flagged values are read and stored only while IsComplex() is true; otherwise reads return 0.0
        // and writes are ignored.
        if (IsComplex())
        {
            CellIndex si = new CellIndex(row, column);

            if (flaggedValues.ContainsKey(si))
                return flaggedValues[si];
        }

        return 0.0;
    }

    public override double GetSecondaryElement(int row)
    {
        throw new System.ArgumentException(ResourceStrings4.GetString(-194558687));
    }

    public override void SetSecondaryElement(double value, int row, int column)
    {
        if (IsComplex())
        {
            CellIndex si = new CellIndex(row, column);

            if (!cells.Contains(si))
                cells.Add(si);

            // Follows the same rule as the primary setter: a second write to the same cell throws.
            flaggedValues.Add(si, (double)value);
        }
    }

    public override void SetSecondaryElement(double value, int row)
    {
        throw new System.ArgumentException(ResourceStrings4.GetString(-194558590));
    }

    public double[] GetValues()
    {
        // Filled from the dictionary's value enumeration, not by walking the cells list.
        double[] result = new double[size];

        int i = 0;
        foreach (double value in values.Values)
            result[i++] = value;

        return result;
    }

    public double[] GetFlaggedValues()
    {
        double[] result = new double[size];

        int i = 0;
        foreach (double value in flaggedValues.Values)
            result[i++] = value;

        return result;
    }

    public override int GetLayoutKey()
    {
        // The low byte comes from cellType and the upper 24 bits from typeFlags.
        int iHash = cellType & 0xFF;
        // Example: cellType 5 with typeFlags 0x300 gives a key of 0x305.
        iHash |= (int)(uint)(typeFlags & 0xFFFFFF00L);
        return iHash;
    }

    public override string ContentToString()
    {
        CellIndex current;
        System.Text.StringBuilder stringRepresentation = new System.Text.StringBuilder();

        stringRepresentation.Append(Name + ResourceStrings4.GetString(-194557739));

        // Writes one line per stored cell in first-set order, appending the secondary value only
        // for complex matrices.
        foreach (CellIndex cell in cells)
        {
            current = cell;

            stringRepresentation.Append(ResourceStrings4.GetString(-194558493) + current.GetRow().ToString() + ResourceStrings4.GetString(-194558468) + current.GetColumn().ToString() + ResourceStrings4.GetString(-194572404));
            stringRepresentation.Append(ResourceStrings4.GetString(-194560905) + GetElement(current.GetRow(), current.GetColumn()).ToString());

            if (IsComplex())
            {
                stringRepresentation.Append(ResourceStrings4.GetString(-194557376) + GetSecondaryElement(current.GetRow(), current.GetColumn()).ToString());
            }

            stringRepresentation.Append('\n');
        }

        return stringRepresentation.ToString();
    }

    private sealed class CellIndex
    {
        private int row;
        private int column;

        public CellIndex(int row, int column)
        {
            this.row = row;
            this.column = column;
        }

        public int GetRow()
        {
            return row;
        }

        /// <summary>
        /// Changing the row or column of a CellIndex that is already a dictionary key changes its
        /// hash, so that entry could no longer be found.
        /// </summary>
        public void SetRow(int row)
        {
            this.row = row;
        }

        public int GetColumn()
        {
            return column;
        }

        public void SetColumn(int column)
        {
            this.column = column;
        }

        public override int GetHashCode()
        {
            // Mixes column × 31 into row, then folds the high 32 bits into the low ones; for row
            // 2, column 1 the hash is 2 XOR 31 = 29.
            long hash = row;
            hash ^= column * 31L;
            return (int)hash ^ (int)(hash >> 32);
        }

        public override bool Equals(object obj)
        {
            // Only an exact CellIndex compares by row and column; any other object falls back to
            // reference equality.
            if (obj.GetType() == typeof(CellIndex))
            {
                if (row != ((CellIndex)obj).GetRow())
                    return false;

                return column == ((CellIndex)obj).GetColumn();
            }

            return base.Equals(obj);
        }

        public override string ToString()
        {
            return ResourceStrings4.GetString(-194557352) + row.ToString() + ResourceStrings4.GetString(-194557358) + column.ToString() + ResourceStrings4.GetString(-194571940);
        }
    }
}
