using System;

/// <summary>
/// Raised when a pose message cannot be sent; the failure of the send is the inner exception.
/// </summary>
internal sealed class PoseWriteException : Exception
{
    public PoseWriteException(Exception innerException)
        : base(innerException.Message, innerException)
    {
    }
}
