/*
 * Player states with explicit values: paused, forward or backward playback, or an I/O error.
 */
namespace ellaZa.Player {
	public enum PlayerState {
		Paused			= 0,
		PlayingForward	= 1,
		PlayingBackward	= 2,
		IOError			= 3,
	}
}
