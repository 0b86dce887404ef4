/*
 * Creates forward or backward playback engines for a given frequency, bytes per channel and
 * channel count.
 */
namespace ellaZa.Player {
	public interface ISoundPlaybackProvider {
		ISoundPlaybackEngine CreateEngineForward( int frequencyHz, int bytesPerChannel, int channels );
		ISoundPlaybackEngine CreateEngineBackward( int frequencyHz, int bytesPerChannel, int channels );
	}
}
