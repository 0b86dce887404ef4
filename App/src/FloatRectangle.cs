/// <summary>
/// Axis-aligned rectangle with a float origin and size, where Right and Bottom are computed as X
/// plus Width and Y plus Height.
/// </summary>
public struct FloatRectangle
{
	public float X;
	public float Y;
	public float Width;
	public float Height;

	public FloatRectangle(SharpDX.Rectangle r)
	{
		X = r.X;
		Y = r.Y;
		Width = r.Width;
		Height = r.Height;
	}

	public FloatRectangle(float left, float top, float width, float height)
	{
		X = left;
		Y = top;
		Width = width;
		Height = height;
	}

	public float Left => X;

	public float Right() => X + Width;

	public float Top => Y;

	public float Bottom() => Y + Height;
}
