/*
 * Passes raw pixel frames on, either converted to one fixed target format or unchanged, and also
 * defines a small immutable two-value pair with value equality. ImageFormatConverter picks one
 * IBitmapStage in its constructor and keeps it. ConvertingBuffer copies each written frame into
 * its own bitmap. DirectBuffer keeps a reference to the written frame and forwards reads to it
 * under a lock. Callers take a frame from GetFrame, hand frames to SetBuffer, and read the result
 * through GetInfo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using cytaRia.Imaging;

internal sealed class Pair2<T0, T1>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 item1;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 item2;

	[DebuggerHidden]
	public Pair2(T0 item1, T1 item2)
	{
		this.item1 = item1;
		this.item2 = item2;
	}

	public T0 GetFirst()
	{
		return item1;
	}

	public T1 GetSecond()
	{
		return item2;
	}

	[DebuggerHidden]
	public override bool Equals(object obj)
	{
		Pair2<T0, T1> other = obj as Pair2<T0, T1>;
		// A null or other-typed obj leaves other null, and since this is never null the check
		// falls through to false.
		if (this == other)
		{
			return true;
		}
		if (other != null && EqualityComparer<T0>.Default.Equals(item1, other.item1))
		{
			return EqualityComparer<T1>.Default.Equals(item2, other.item2);
		}
		return false;
	}

	[DebuggerHidden]
	public override int GetHashCode()
	{
		// Mixes the two item hashes with fixed multipliers so the order of the items matters; the
		// default comparer gives null items a hash of 0.
		return (768558687 + EqualityComparer<T0>.Default.GetHashCode(item1)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(item2);
	}

	[DebuggerHidden]
	public override string ToString()
	{
		T0 first = item1;
		T1 second = item2;
		// Null items are passed as null arguments, which string.Format renders as empty text.
		string arg = ((first == null) ? null : first.ToString());
		string arg2 = ((second == null) ? null : second.ToString());
		return string.Format(null, ResourceStrings4.GetString(-194573044), new object[] { arg, arg2 });
	}
}

internal sealed class ImageFormatConverter : IImageSource
{
	private const BitmapFormat RgbSourceFormat = (BitmapFormat)25;

	private const BitmapFormat BgrSourceFormat = (BitmapFormat)26;

	private const BitmapFormat DefaultTargetFormat = (BitmapFormat)34;

	private readonly int frameSize;

	private readonly IBitmapStage stage;

	public ImageFormatConverter(IVideoConfig config, BitmapFormat sourceFormat, BitmapFormat targetFormat = DefaultTargetFormat)
	{
		// Byte size of one source frame, e.g. 640 x 480 at 3 bytes per pixel gives 921600; it uses
		// the source format even when the stage converts.
		frameSize = config.GetWidth() * config.GetHeight() * BitmapFormatExtensions.BytesPerPixel(sourceFormat);
		if (sourceFormat != targetFormat)
		{
			// Differing formats go through a copying conversion; equal formats skip the copy and
			// share the written frame.
			stage = new ConvertingBuffer(config.GetWidth(), config.GetHeight(), sourceFormat, targetFormat);
		}
		else
		{
			stage = new DirectBuffer(config.GetWidth(), config.GetHeight(), sourceFormat);
		}
	}

	public IFrameBuffer GetFrame()
	{
		// Each call allocates a new frame of frameSize bytes; nothing here reuses or tracks it.
		return new LockedByteSource(frameSize);
	}

	public BitmapFormat GetFormat()
	{
		// The stage's output format, which is the target format when converting and the source
		// format otherwise.
		return stage.GetBuffer().GetInfo().Format;
	}

	public IImageFrame GetInfo()
	{
		return stage.GetBuffer();
	}

	public void SetBuffer(IFrameBuffer buffer)
	{
		stage.Write(buffer);
	}

	private sealed class ConvertingBuffer : IBitmapStage
	{
		private readonly BitmapProvider target;

		private readonly Action<byte[], byte[]> convert;

		public ConvertingBuffer(int width, int height, BitmapFormat sourceFormat, BitmapFormat targetFormat)
		{
			target = new BitmapProvider(width, height, targetFormat);
			// Only DefaultTargetFormat as target and the two known source formats are accepted;
			// anything else throws NotSupportedException during construction.
			if (targetFormat != DefaultTargetFormat)
			{
				throw new NotSupportedException(string.Format(ResourceStrings4.GetString(-194703997), targetFormat));
			}
			switch (sourceFormat)
			{
			case RgbSourceFormat:
				convert = ConvertRgb;
				return;
			case BgrSourceFormat:
				// Both sides' bytes per pixel are passed so the converter can step through buffers
				// of different strides over width times height pixels.
				convert = (source, destination) => ImageConverters.BgrToBgr(source, BitmapFormatExtensions.BytesPerPixel(BgrSourceFormat), target.GetInfo().Width * target.GetInfo().Height, destination, BitmapFormatExtensions.BytesPerPixel(target.GetInfo().Format));
				return;
			default:
				throw new NotSupportedException(string.Format(ResourceStrings4.GetString(-194703878), sourceFormat));
			}
		}

		public IImageFrame GetBuffer()
		{
			return target;
		}

		public void Write(IFrameBuffer source)
		{
			// GetData on each side is paired with Reset; the nested finally blocks release the
			// target before the source, and still release the source if fetching target data or
			// converting throws.
			byte[] sourceData = source.GetData();
			try
			{
				byte[] targetData = target.GetData();
				try
				{
					convert(sourceData, targetData);
				}
				finally
				{
					target.Reset();
				}
			}
			finally
			{
				source.Reset();
			}
		}

		private void ConvertRgb(byte[] source, byte[] destination)
		{
			ImageConverters.RgbToBgr(source, BitmapFormatExtensions.BytesPerPixel(RgbSourceFormat), target.GetInfo().Width * target.GetInfo().Height, destination, BitmapFormatExtensions.BytesPerPixel(target.GetInfo().Format));
		}
	}

	private sealed class DirectBuffer : IBitmapStage
	{
		private readonly BitmapBuffer buffer;

		public DirectBuffer(int width, int height, BitmapFormat format)
		{
			buffer = new BitmapBuffer(width, height, format);
		}

		public IImageFrame GetBuffer()
		{
			return buffer;
		}

		public void Write(IFrameBuffer source)
		{
			// No copy is made: the stage points at the caller's frame, so later reads see whatever
			// that frame holds.
			buffer.SetInner(source);
		}

		/// <summary>
		/// GetData takes syncRoot and leaves it held, and Reset releases it, so the two must run as
		/// a pair on the same thread, and SetInner cannot swap the frame in between.
		/// </summary>
		internal sealed class BitmapBuffer : IImageFrame, IFrameBuffer
		{
			private IFrameBuffer inner;

			private BitmapInfo info;

			private readonly object syncRoot = new object();

			public BitmapBuffer(int width, int height, BitmapFormat format)
			{
				BitmapInfo bitmapInfo = default(BitmapInfo);
				bitmapInfo.Width = width;
				bitmapInfo.Height = height;
				bitmapInfo.Format = format;
				SetInfo(bitmapInfo);
			}

			public void SetInner(IFrameBuffer bitmap)
			{
				object obj = syncRoot;
				bool lockTaken = false;
				try
				{
					Monitor.Enter(obj, ref lockTaken);
					inner = bitmap;
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(obj);
					}
				}
			}

			public BitmapInfo GetInfo()
			{
				return info;
			}

			private void SetInfo(BitmapInfo value)
			{
				info = value;
			}

			public byte[] GetData()
			{
				Monitor.Enter(syncRoot);
				try
				{
					// The lock stays held after a successful return; only a failure releases it,
					// such as when no frame has been set yet and inner is null.
					return inner.GetData();
				}
				catch (Exception)
				{
					Monitor.Exit(syncRoot);
					throw;
				}
			}

			public void Reset()
			{
				inner.Reset();
				Monitor.Exit(syncRoot);
			}

			public void Subscribe(Action<byte[]> bitmapAction)
			{
				object obj = syncRoot;
				bool lockTaken = false;
				try
				{
					Monitor.Enter(obj, ref lockTaken);
					inner.Subscribe(bitmapAction);
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(obj);
					}
				}
			}
		}
	}

	private interface IBitmapStage
	{
		IImageFrame GetBuffer();

		void Write(IFrameBuffer buffer);
	}
}
