/*
 * Holds a frame number and three flags, all true by default, and converts them to and from comma
 * text such as "12,1,0,1", with the frame first and the flags in index order.
 */
using System;
using System.Globalization;

public sealed class FrameFlags
{
	private int frame;
	public bool[] Flags;
	public FrameFlags(int frame)
	{
		this.SetFrame(frame);
		this.Flags = new bool[3];
		this.Flags[2] = true;
		this.Flags[1] = true;
		this.Flags[0] = true;
	}
	private static readonly CultureInfo culture = CultureInfo.InvariantCulture;
	public int GetFrame()
	{
		return this.frame;
	}
	public void SetFrame(int value)
	{
		this.frame = value;
	}
	public override string ToString()
	{
		int currentFrame = this.GetFrame();
		string text = currentFrame.ToString();
		for (int i = 0; i < this.Flags.Length; i++)
		{
			text += ",";
			text += (this.Flags[i] ? "1" : "0");
		}
		return text;
	}
	public void ParseFlags(string text)
	{
		string[] array = text.Split(new char[]
		{
			','
		});
		if (array.Length == 0)
		{
			return;
		}
		this.SetFrame(Convert.ToInt32(array[0], FrameFlags.culture));
		// With fewer than four fields, for example "12,1", the frame is still set but every flag
		// keeps its old value.
		if (array.Length < this.Flags.Length + 1)
		{
			return;
		}
		for (int i = 0; i < this.Flags.Length; i++)
		{
			// Any number other than 1, such as 2, reads as false; a field that is not an integer
			// makes Convert.ToInt32 throw.
			this.Flags[i] = (Convert.ToInt32(array[i + 1], FrameFlags.culture) == 1);
		}
	}
}
