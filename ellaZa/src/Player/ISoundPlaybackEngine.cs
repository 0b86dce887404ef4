/*
 * Disposable sound playback contract: callers pass byte ranges to AddDataPortion and call Run, and
 * can read volume, buffer capacity and usage, latency, byte rate, position and total read, most in
 * both bytes and seconds.
 */
namespace ellaZa.Player {
	public interface ISoundPlaybackEngine : System.IDisposable {
		double Volume { get; set; }

		void AddDataPortion( byte[] data, int offset, int count );
		void Run();

		int MaxBufferSizeInBytes { get; }
		double MaxBufferSizeInSeconds { get; }

		int UsedBufferSizeInBytes { get; }
		double UsedBufferSizeInSeconds { get; }

		double LatencyInSeconds { get; }

		int RateInBytesPerSecond { get; }

		long CurrentPositionInBytes { get; }
		double CurrentPositionInSeconds { get; }

		long TotalReadInBytes { get; }
		double TotalReadInSeconds { get; }
	}
}
