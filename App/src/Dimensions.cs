/// <summary>
/// Holds two signed sizes and four unsigned values behind plain get and set method pairs. Nothing
/// is validated, derived or linked between fields, so any int or uint, negatives included, is
/// stored and returned unchanged.
/// </summary>
internal sealed class Dimensions
{
    private int _width;
    private int _height;
    private uint _flags;
    private uint _mask;
    private uint _limit;
    private uint _stride;

    public int GetWidth()
    {
        return _width;
    }
    public void SetWidth(int value)
    {
        _width = value;
    }
    public int GetHeight()
    {
        return _height;
    }
    public void SetHeight(int value)
    {
        _height = value;
    }
    public uint GetFlags()
    {
        return _flags;
    }
    public void SetFlags(uint value)
    {
        _flags = value;
    }
    public uint GetMask()
    {
        return _mask;
    }
    public void SetMask(uint value)
    {
        _mask = value;
    }
    public uint GetLimit()
    {
        return _limit;
    }
    public void SetLimit(uint value)
    {
        _limit = value;
    }
    public uint GetStride()
    {
        return _stride;
    }
    public void SetStride(uint value)
    {
        _stride = value;
    }
}
