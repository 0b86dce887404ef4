/*
 * Renderer contract that extends IRenderer with rendering of a produced image.
 */
namespace ellaZa.Player {
	public interface IImageRenderer : IRenderer {
		void Render( IProducedImage image );
	}
}
