namespace ellaZa.Player {
	/// <summary>
	/// Common base of the renderers a channel accepts: IImageRenderer, IDecodedRenderer and
	/// IGyroRenderer.
	/// </summary>
	public interface IRenderer {
	}
}
