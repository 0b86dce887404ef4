using velveMex;
using ellaZa.Codecs.ImageLike.Contracts;

namespace ellaZa.Codecs.ImageLike.Depth
{
	/// <summary> Represents read-only header of a depth item. </summary>

	public interface IDepthItemHeaderReadonly : IImageLikeItemHeaderReadonly
	{
		/// <summary> Returns approximation of the corresponding point from the depth map to corresponding point from the color map. </summary>
        IDepthToColorApproximation DepthToColorApproximation { get; }
	}
}
