/*
 * Keeps one name-to-value dictionary per frame index of a two-dimensional table, plus the names in
 * first-use order. SetEntry records the name, makes the written frame current and grows the frame
 * list as needed. Reads index frames directly and throw if the frame or the name is missing. The
 * single-key indexer works on the current frame, so its result depends on the last SetEntry.
 */
using System;
using System.Collections.Generic;

public sealed partial class KeyedFrameTable : ArrayTypeInfo
{
	private List<string> names;
	private List<Dictionary<string, ArrayTypeInfo>> frames;
	private int currentFrame;
	public KeyedFrameTable(string name, int[] dimensions, int elementType) : base(name, dimensions, 2, elementType)
	{
		// Capacity is rows times columns, but frames are created only by SetEntry, so the list
		// starts empty.
		this.frames = new List<Dictionary<string, ArrayTypeInfo>>(dimensions[0] * dimensions[1]);
		this.names = new List<string>();
	}
	public ArrayTypeInfo this[string name]
	{
		get
		{
			return this.GetEntry(name, this.currentFrame);
		}
		set
		{
			this[name, this.currentFrame] = value;
		}
	}
	public ArrayTypeInfo this[string name, int frame]
	{
		get
		{
			return this.GetEntry(name, frame);
		}
		set
		{
			this.SetEntry(name, frame, value);
		}
	}
	public void SetEntry(string name, int row, int column, ArrayTypeInfo value)
	{
		this[name, base.GetIndex(row, column)] = value;
	}
	public ArrayTypeInfo GetEntry(string name, int row, int column)
	{
		return this.GetEntry(name, base.GetIndex(row, column));
	}
	public void SetEntry(string name, int frame, ArrayTypeInfo value)
	{
		bool isNew = false;
		if (!this.names.Contains(name))
		{
			this.names.Add(name);
			isNew = true;
		}
		this.currentFrame = frame;
		// Frame dictionaries are appended until the requested frame index exists.
		while (this.frames.Count == 0 || this.frames.Count <= frame)
		{
			this.frames.Add(new Dictionary<string, ArrayTypeInfo>());
		}
		// Removing before Add stops Add from throwing when a known name is written again to the
		// same frame. A new name cannot be present yet.
		if (!isNew)
		{
			this.frames[frame].Remove(name);
		}
		this.frames[frame].Add(name, value);
	}
	public ArrayTypeInfo GetEntry(string name, int frame)
	{
		return this.frames[frame][name];
	}
	public int GetMaxNameLength()
	{
		int num = 0;
		foreach (string text in this.names)
		{
			if (text.Length > num)
			{
				num = text.Length;
			}
		}
		// The +1 leaves room for a zero byte after the longest name; for example, a longest name
		// of 3 characters gives 4.
		return num + 1;
	}
	public byte[] EncodeNames()
	{
		// Each name gets a fixed zero-padded slot of GetMaxNameLength bytes, with each character
		// narrowed to one byte. For example, names ab and xyz give 8 bytes: a,b,0,0,x,y,z,0.
		byte[] array = new byte[this.GetMaxNameLength() * this.names.Count];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = 0;
		}
		int num = 0;
		foreach (string text in this.names)
		{
			for (int j = 0; j < text.Length; j++)
			{
				array[num + j] = (byte)text[j];
			}
			num += this.GetMaxNameLength();
		}
		return array;
	}
	public List<Dictionary<string, ArrayTypeInfo>> GetFrames()
	{
		return this.frames;
	}
	public override string ContentToString()
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		stringBuilder.Append(base.Name + ResourceStrings4.GetString(-194557739));
		// A 1x1 table lists each name with its value in the current frame. Larger tables list the
		// dimensions and then the names only.
		if (base.GetRowsCount() * base.GetColumnsCount() == 1)
		{
			foreach (string text in this.names)
			{
				stringBuilder.Append(ResourceStrings4.GetString(-194560905) + text + ResourceStrings4.GetString(-194560962) + this[text].ContentToString() + ResourceStrings4.GetString(-194560952));
			}
		}
		else
		{
			stringBuilder.Append('\n');
			stringBuilder.Append(base.GetRowsCount().ToString() + ResourceStrings4.GetString(-194557866) + base.GetColumnsCount().ToString());
			stringBuilder.Append(ResourceStrings4.GetString(-194558476));
			foreach (string text2 in this.names)
			{
				stringBuilder.Append(ResourceStrings4.GetString(-194560905) + text2 + ResourceStrings4.GetString(-194560952));
			}
		}
		return stringBuilder.ToString();
	}
}
