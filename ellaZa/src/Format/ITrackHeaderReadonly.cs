/*
 * Read-only track header view: its TrackKind, opaque Data and item headers.
 */
using System.Collections.Generic;

namespace ellaZa.Format
{
    public interface ITrackHeaderReadonly : IDataReadonly
    {
        TrackKind Kind { get; }

        IEnumerable<IItemHeaderReadonly> ItemHeaders { get; }
    }
}
