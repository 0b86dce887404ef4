using SharpDX;
using System.Runtime.InteropServices;

/// <summary>
/// Record of four float values
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct FloatQuad
{
	public float X;
	public float Y;
	public float Z;
	public float W;

	/// <summary>
	/// Standard size of the structure
	/// </summary>
	public static int GetSizeInBytes()
	{
		// Four 4-byte floats give 16 bytes, matching the sequential layout above.
		return 4 * 4;
	}
};
