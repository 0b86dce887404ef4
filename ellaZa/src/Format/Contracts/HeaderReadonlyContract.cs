/*
 * Implements IHeaderReadonly with members that return only defaults: zero or the default enum
 * value for the scalars, and null for the collections and the byte array.
 */
using System.Collections.Generic;

namespace ellaZa.Format.Contracts {
	internal abstract class HeaderReadonlyContract : IHeaderReadonly {
		public VideoKind Kind { get { return default(VideoKind); } }
		public double FramesPerSecond { get { return default(double); } }
		public string AuthorSid { get { return null; } }
		public IEnumerable<double?> CamerasHeightsInMeters { get { return null; } }
		public IEnumerable<ITrackHeaderReadonly> TrackHeaders { get { return null; } }

		public byte[] Data { get { return null; } }
	}
}
