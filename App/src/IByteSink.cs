/// <summary>
/// Receives a byte array and a count of bytes to take from it.
/// </summary>
internal interface IByteSink
{
    void Write(byte[] data, int count);
}
