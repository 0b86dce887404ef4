/*
 * Holds mutable session state: an index range, an active flag, a timestamp, retry counters,
 * calibration arrays and a remote endpoint. Clone copies the scalars and shares the endpoint
 * reference. It gives each array a new array filled with what each element's rotated-copy method
 * returns.
 */
using System.Net;

public sealed class SessionInfo
{
    private int firstIndex;
    private int lastIndex;
    private bool active;
    private double timeStamp;
    /// <summary>
    /// Nothing in this class ties retryCount to maxRetries; any limit is enforced by callers.
    /// </summary>
    private int retryCount;
    private int maxRetries;
    private CalibrationState[] segments;
    private CalibrationParameters[] blocks;
    private IPEndPoint remoteEndPoint;

    public int GetFirstIndex()
    {
        return firstIndex;
    }

    public void SetFirstIndex(int value)
    {
        firstIndex = value;
    }

    public int GetLastIndex()
    {
        return lastIndex;
    }

    public void SetLastIndex(int value)
    {
        lastIndex = value;
    }

    public bool IsActive()
    {
        return active;
    }

    public void SetActive(bool value)
    {
        active = value;
    }

    public double GetTimeStamp()
    {
        return timeStamp;
    }

    public void SetTimeStamp(double value)
    {
        timeStamp = value;
    }

    public int GetRetryCount()
    {
        return retryCount;
    }

    public void SetRetryCount(int value)
    {
        retryCount = value;
    }

    public int GetMaxRetries()
    {
        return maxRetries;
    }

    public void SetMaxRetries(int value)
    {
        maxRetries = value;
    }

    public CalibrationState[] GetSegments()
    {
        return segments;
    }

    public void SetSegments(CalibrationState[] value)
    {
        segments = value;
    }

    public CalibrationParameters[] GetBlocks()
    {
        return blocks;
    }

    public void SetBlocks(CalibrationParameters[] value)
    {
        blocks = value;
    }

    public IPEndPoint GetRemoteEndPoint()
    {
        return remoteEndPoint;
    }

    public void SetRemoteEndPoint(IPEndPoint value)
    {
        remoteEndPoint = value;
    }

    public SessionInfo Clone()
    {
        var copy = new SessionInfo();
        copy.SetFirstIndex(GetFirstIndex());
        copy.SetLastIndex(GetLastIndex());
        copy.SetActive(IsActive());
        copy.SetTimeStamp(GetTimeStamp());
        copy.SetRetryCount(GetRetryCount());
        copy.SetMaxRetries(GetMaxRetries());
        // The endpoint is not copied, so both instances refer to the same IPEndPoint object.
        copy.SetRemoteEndPoint(GetRemoteEndPoint());

        // A null array stays null in the copy, and each non-null array gets a new array of the
        // same length.
        if (GetSegments() != null)
        {
            copy.SetSegments(new CalibrationState[GetSegments().Length]);
            for (int i = 0; i < GetSegments().Length; i++)
            {
                // Each slot holds the result of RotatedCopy, not the original element, so every
                // element must be non-null.
                copy.GetSegments()[i] = GetSegments()[i].RotatedCopy();
            }
        }

        if (GetBlocks() != null)
        {
            copy.SetBlocks(new CalibrationParameters[GetBlocks().Length]);
            for (int i = 0; i < GetBlocks().Length; i++)
            {
                // Blocks are filled the same way through CreateRotated, one result per source
                // element.
                copy.GetBlocks()[i] = GetBlocks()[i].CreateRotated();
            }
        }

        return copy;
    }
}
