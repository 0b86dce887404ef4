/*
 * Read-only track tail view: opaque Data plus per-item tails as data views.
 */
using System.Collections.Generic;

namespace ellaZa.Format
{
    public interface ITrackTailReadonly : IDataReadonly
    {
        IEnumerable<IDataReadonly> ItemTails { get; }
    }
}
