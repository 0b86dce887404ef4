using System;
using System.Collections.Generic;
using System.IO;

using evveTix.CharacterAnimation.ImportExport.ValveDMX;

public abstract class DmxReader : IDisposable
{
	public ResourceHeader header;

	public abstract DmxValue[] ReadValues();

	public abstract Dictionary<Guid, DmxValue> ReadValueMap();

	public abstract void Dispose();

	/// <summary>
	/// Picks a reader by the format named in the first line; one known format throws its own error
	/// and any other format throws a general one.
	/// </summary>
	public static DmxReader Open(Stream stream)
	{
		ResourceHeader fileHeader = ResourceHeader.Parse(ReadFirstLine(stream));
		if (fileHeader.Format == ResourceStrings4.GetString(-194541290))
		{
			DmxTextReader reader = new DmxTextReader(stream);
			reader.header = fileHeader;
			return reader;
		}
		if (fileHeader.Format == ResourceStrings4.GetString(-194541273))
			throw new FileFormatException(ResourceStrings4.GetString(-194541130));
		throw new FileFormatException(ResourceStrings4.GetString(-194541208));
	}

	private static string ReadFirstLine(Stream stream)
	{
		// The stream is rewound so the chosen reader starts again from the header; the stream must
		// be seekable.
		string line = new StreamReader(stream).ReadLine();
		stream.Seek(0L, SeekOrigin.Begin);
		return line;
	}
}
