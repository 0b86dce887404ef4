/*
 * Read-only view of the file header; Header's copy constructor reads every member listed here.
 */
using System.Collections.Generic;

namespace ellaZa.Format
{
    public interface IHeaderReadonly : IDataReadonly
    {
        VideoKind Kind { get; }

        double FramesPerSecond { get; }

        string AuthorSid { get; }

        IEnumerable<double?> CamerasHeightsInMeters { get; }

        IEnumerable<ITrackHeaderReadonly> TrackHeaders { get; }
    }
}
