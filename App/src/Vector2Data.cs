/// <summary>
/// A plain pair of doubles, X then Y, 16 bytes in sequential layout.
/// </summary>
internal struct Vector2Data
{
    public double X;
    public double Y;
}
