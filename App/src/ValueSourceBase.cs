/// <summary>
/// Thin wrapper over Matrix3 that renames row count, column count, array export and indexed
/// assignment. SetCell takes the value before the row and column.
/// </summary>
public class ValueSourceBase
    : Matrix3
{
    public ValueSourceBase(int rows, int columns)
        : base(rows, columns)
    {
    }

    public int GetPrimaryCount()
    {
        return RowCount();
    }
    public int GetSecondaryCount()
    {
        return ColumnCount();
    }
    public double[,] GetMatrix()
    {
        return ToArray();
    }
    public void SetCell(double value, int row, int column)
    {
        this[row, column] = value;
    }
}
