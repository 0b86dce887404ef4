using System.Collections.Generic;

public interface ISkeletonPackage : IPayloadSource
{
    ellaZa.Format.TrackKind GetHeader();
    IReadOnlyList<IShortReader> GetStreams();
}
