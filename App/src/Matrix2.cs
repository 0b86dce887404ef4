/// <summary>
/// Packs component, limb and axis into one column: 1,2,0 gives 15.
/// </summary>
public sealed class Matrix2 : ValueSourceBase
{
    public void SetCell(double value, int row, int component, int limb, int axis)
    {
        base.SetCell(value, row, component*9 + limb*3 + axis);
    }


}
