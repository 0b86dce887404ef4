using System.IO;

/// <summary>
/// Thrown when stored binary data is missing, truncated or out of range for the value being read.
/// </summary>
internal sealed class NullDataException : IOException
{
    public NullDataException()
        : base("Invalid or missing data")
    {
    }

    public NullDataException(string message)
        : base(message)
    {
    }
}
