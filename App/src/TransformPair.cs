/// <summary>
/// Local and global Matrix4Data, 256 bytes, read as an array by the native mesh transforms call.
/// </summary>
internal struct TransformPair
{
    public Matrix4Data Local;
    public Matrix4Data Global;
}
