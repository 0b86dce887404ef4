using System;
using System.IO;

/// <summary>
/// A write-only stream that keeps no bytes, only counts them; AnimationFileWriter writes an entry
/// into it to learn the entry's size.
/// </summary>
internal sealed class LengthTrackingStream : Stream
{
	private long length;

	public override bool CanRead { get { return false; } }

	public override bool CanSeek { get { return false; } }

	public override bool CanWrite { get { return true; } }

	public override long Length { get { return length; } }

	public override long Position
	{
		get { return length; }
		set { throw new NotSupportedException(); }
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		length += count;
	}

	public override void Flush()
	{
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		throw new NotSupportedException();
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		throw new NotSupportedException();
	}

	public override void SetLength(long value)
	{
		throw new NotSupportedException();
	}
}
