/*
 * Read-only tail view: opaque Data plus a sequence of track tails.
 */
using System.Collections.Generic;

namespace ellaZa.Format
{
    public interface ITailReadonly : IDataReadonly
    {
        IEnumerable<ITrackTailReadonly> TrackTails { get; }
    }
}
