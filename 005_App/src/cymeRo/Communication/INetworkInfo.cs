namespace cymeRo.Communication
{
    /// <summary>
    /// Information about a network host that it sends in its hello messages; hosts are told apart
    /// by their Equals.
    /// </summary>
    public interface INetworkInfo
    {
    }
}
