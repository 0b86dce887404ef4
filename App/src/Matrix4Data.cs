/// <summary>
/// Sixteen sequential doubles, 128 bytes, handed by pointer to native transform calls, so fields
/// must not be reordered.
/// </summary>
internal struct Matrix4Data
{
    public double M11;
    public double M12;
    public double M13;
    public double M14;
    public double M21;
    public double M22;
    public double M23;
    public double M24;
    public double M31;
    public double M32;
    public double M33;
    public double M34;
    public double M41;
    public double M42;
    public double M43;
    public double M44;
}
