/// <summary>
/// Renders tiled passes into a target. RenderPass2 binds the targets and, when init is set, clears
/// them to transparent black. It then binds the atlas, plus atlas2 and the mask only where the
/// effect has those parameters, applies pass 0 with the blend state and draws
/// iCount*cellColumns*cellRows items; RenderPass3 is RenderPass2 with the clear. TileWriter lays
/// out sprites for a rowCount by columnCount grid of tiles, each split into cells of cellWidth by
/// GetPassCount() (1), clipped at the tile edge: a tile 10 wide with cellWidth 4 and 3 columns
/// gives widths 4, 4 and 2. Each sprite gets a running index, its tileIndex and the full sheet
/// size.
/// </summary>
public class TiledRenderPass : RenderPass {
	int cellWidth;

	protected int tileOffsetX;

	protected int tileOffsetY;

	protected int tileStrideX;

	protected int tileStrideY;

	SharpDX.Toolkit.Graphics.EffectParameter atlasParameter;
	SharpDX.Toolkit.Graphics.EffectParameter atlas2Parameter;
	SharpDX.Toolkit.Graphics.EffectParameter maskParameter;
	protected int passIndex;

	int cellColumns;
	int cellRows;

	public int GetPassCount() {
		return 1;
	}

	protected SharpDX.Toolkit.Graphics.RenderTarget2D RenderPass3(SharpDX.Toolkit.Graphics.Texture2DBase atlas, SharpDX.Toolkit.Graphics.Texture2DBase atlas2, SharpDX.Toolkit.Graphics.Texture2DBase mask, int iCount) {
		return RenderPass2(atlas, atlas2, mask, iCount, true);
	}

	protected SharpDX.Toolkit.Graphics.RenderTarget2D RenderPass2(SharpDX.Toolkit.Graphics.Texture2DBase atlas, SharpDX.Toolkit.Graphics.Texture2DBase atlas2, SharpDX.Toolkit.Graphics.Texture2DBase mask, int iCount, bool init) {
		BindTargets();
		if (init) {
			device.Clear(SharpDX.Toolkit.Graphics.ClearOptions.Target, new SharpDX.Color(0), 1f, 0);
		}
		atlasParameter.SetResource(atlas);
		if (atlas2Parameter != null) {
			atlas2Parameter.SetResource(atlas2);
		}
		if (maskParameter != null) {
			maskParameter.SetResource(mask);
		}

		device.SetBlendState(GetBlendState());
		effect.CurrentTechnique.Passes[0].Apply();
		depthBuffer.Draw(iCount*cellColumns*cellRows);

		effect.CurrentTechnique.Passes[0].UnApply(false);

		return target;
	}

	private sealed class TileWriter {
		public int tileWidth;
		public int tileHeight;
		public int columnCount;
		public TiledRenderPass owner;
		public int rowCount;

		internal void WriteTiles(RenderContext.DepthStencilBuffer2 buffer) {
			SharpDX.Rectangle result = new SharpDX.Rectangle(0, 0, 0, 0);
			SharpDX.Rectangle format = new SharpDX.Rectangle(0, 0, 0, 0);

			int index = 0;


			SharpDX.Rectangle targetPageLimits = new SharpDX.Rectangle(0, 0, tileWidth, tileHeight);
			for (int row = 0; row < rowCount; row++) {
				for (int column = 0; column < columnCount; column++) {
					targetPageLimits.X = column * tileWidth;
					targetPageLimits.Y = row * tileHeight;

					int tileIndex = row * columnCount + column;
					result.Y = tileIndex * owner.GetPassCount();

					for (int i = 0; i < owner.cellColumns; i++) {

						format.X = (tileWidth*column + owner.cellWidth*i);
						format.Width = owner.cellWidth;
						if (format.Right > targetPageLimits.Right) {
							format.Width = (targetPageLimits.Right - format.X);
						}

						for (int j = 0; j < owner.cellRows; j++) {
							format.Y = (tileHeight*row + owner.GetPassCount()*j);
							format.Height = owner.GetPassCount();
							if (format.Bottom > targetPageLimits.Bottom) {
								format.Height = (targetPageLimits.Bottom - format.Y);
							}
							result.Width = format.Width;
							result.Height = format.Height;

							owner.depthBuffer.SetSprite((tileWidth * columnCount), (tileHeight * rowCount), result, format, index, tileIndex);


							index++;
						}
					}
				}
			}
		}
	}
}
