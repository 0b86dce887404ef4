/*
 * Writes a recording session file filled with synthetic frames. The constructor validates the
 * layout against the cameras and builds one Stream2 per enabled track, in depth, color, gyro
 * order. Each track holds one pre-encoded Frame per camera, or per gyro for the gyro track. Save
 * writes a header, then duration blocks that repeat the same frame bytes for every stream, then an
 * index. The header and index entries both come from each frame's Encoder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using velveMex;
using cytaRia;
using cytaRia.Imaging;
using evveTix.Optics;
using evveTix.Video;

public sealed class VideoRecorder
{
	private readonly VideoLayout videoLayout;

	private readonly IList<Camera> cameras;

	/// <summary>
	/// Number of blocks Save writes; the constructor requires it to be positive.
	/// </summary>
	private readonly int duration;

	/// <summary>
	/// Written as the header weight. Values at or below float.Epsilon, including zero and
	/// negatives, are rejected.
	/// </summary>
	private readonly float frameTime;

	/// <summary>
	/// Position in this list is the stream index used in blocks, and it is also the order in the
	/// header and index.
	/// </summary>
	private readonly IList<Stream2> streams = new List<Stream2>();

	/// <summary>
	/// The camera count must equal videoLayout.CamerasCount, while the gyro stream is sized by
	/// GyroCount instead.
	/// </summary>
	public VideoRecorder(VideoLayout videoLayout, IList<Camera> cameras, int duration, float frameTime)
	{
		if (videoLayout == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194603464));
		}
		if (cameras == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194603469));
		}
		if (cameras.Count != videoLayout.CamerasCount)
		{
			throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194603442));
		}
		if (duration <= 0)
		{
			throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194603438));
		}
		if (frameTime <= float.Epsilon)
		{
			throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194603411));
		}
		this.videoLayout = videoLayout;
		this.cameras = cameras;
		this.duration = duration;
		this.frameTime = frameTime;
		if (videoLayout.HasDepth)
		{
			Stream2 item = new Stream2(ellaZa.Format.TrackKind.Depth, cameras.Count, CreateDepthFrame);
			streams.Add(item);
		}
		if (videoLayout.HasColor)
		{
			Stream2 item2 = new Stream2(ellaZa.Format.TrackKind.Color, cameras.Count, CreateColorFrame);
			streams.Add(item2);
		}
		if (videoLayout.HasGyros)
		{
			Stream2 item3 = new Stream2(ellaZa.Format.TrackKind.Gyro, videoLayout.GyroCount, CreateGyroFrame);
			streams.Add(item3);
		}
	}

	/// <summary>
	/// Uses two bytes per pixel, so 640×480 gives 614,400 bytes. A freshly allocated buffer is run
	/// through DepthSensorSource, and the encoder's Decode then fills Data and returns the bytes
	/// written. The camera's horizontal and vertical field of view are passed to SetMinDepth and
	/// SetMaxDepth.
	/// </summary>
	private Frame CreateDepthFrame(int index)
	{
		int resolutionWidth = cameras[index].ResolutionWidth;
		int resolutionHeight = cameras[index].ResolutionHeight;
		int frameSize = resolutionWidth * resolutionHeight * 2;
		DepthCalibrationData calibration = new DepthCalibrationData();
		calibration.SetOffsetX(resolutionWidth);
		calibration.SetOffsetY(resolutionHeight);
		calibration.SetMinDepth(new double?(cameras[index].HorizontalFieldOfViewInDegrees));
		calibration.SetMaxDepth(new double?(cameras[index].VerticalFieldOfViewInDegrees));
		calibration.Background = new BytePairKey(new byte[frameSize], new byte[frameSize]);
		calibration.SetColorApproximation(DepthToColorApproximation.Default);
		byte[] source = new byte[frameSize];
		byte[] source2 = new byte[frameSize];
		DepthSensorSource sensorSource = new DepthSensorSource(calibration.Background, null);
		sensorSource.Process(source, source.Length, source2);
		Frame obj = new Frame
		{
			Encoder = new DepthFrameCompressor(true, calibration, null),
			Data = new byte[frameSize]
		};
		obj.DataLength = obj.Encoder.Decode(source2, source2.Length, obj.Data);
		return obj;
	}

	/// <summary>
	/// Uses three bytes per pixel. Field-of-view values are set only when the layout has no depth
	/// track; otherwise both are null.
	/// </summary>
	private Frame CreateColorFrame(int index)
	{
		int resolutionWidth = cameras[index].ResolutionWidth;
		int resolutionHeight = cameras[index].ResolutionHeight;
		int frameSize = resolutionWidth * resolutionHeight * 3;
		ImageDescriptor descriptor = new ImageDescriptor();
		descriptor.SetOffsetX(resolutionWidth);
		descriptor.SetOffsetY(resolutionHeight);
		descriptor.SetMinDepth(videoLayout.HasDepth ? null : new double?(cameras[index].HorizontalFieldOfViewInDegrees));
		descriptor.SetMaxDepth(videoLayout.HasDepth ? null : new double?(cameras[index].VerticalFieldOfViewInDegrees));
		descriptor.SetFormat((BitmapFormat)25);
		descriptor.Background = new BytePairKey(new byte[frameSize], new byte[frameSize]);
		byte[] source = new byte[frameSize];
		byte[] source2 = new byte[frameSize];
		ImageConverter converter = new ImageConverter(descriptor.Background, descriptor.GetFormat(), descriptor.GetWidth(), descriptor.GetHeight());
		converter.Process(source, source.Length, source2);
		Frame obj = new Frame
		{
			Encoder = new FrameCodec(true, descriptor, null),
			Data = new byte[frameSize]
		};
		obj.DataLength = obj.Encoder.Decode(source2, source2.Length, obj.Data);
		return obj;
	}

	/// <summary>
	/// The index is not used, so every gyro frame holds the same single identity pose at time zero.
	/// </summary>
	private Frame CreateGyroFrame(int index)
	{
		GyroQuaternionCodec codec = new GyroQuaternionCodec(new PersistentState(), null);
		PoseWriter writer = new PoseWriter(0, 0);
		writer.WriteHeaderPose(zalleLixMath.Quaternion.Identity, TimeSpan.Zero);
		Frame obj = new Frame();
		obj.Encoder = codec;
		obj.Data = new byte[writer.GetBufferLength()];
		obj.DataLength = writer.CopyTo(codec, obj.Data);
		return obj;
	}

	/// <summary>
	/// FileMode.Create replaces any existing file. For example, duration 3 with two streams writes
	/// three blocks, each holding entry 0 and then entry 1.
	/// </summary>
	public void Save(string sessionPath)
	{
		if (string.IsNullOrEmpty(sessionPath))
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194603400));
		}
		using (FileStream output = new FileStream(sessionPath, FileMode.Create, FileAccess.Write))
		{
			CheckpointWriter writer = new CheckpointWriter(output);
			writer.WriteHeader(CreateHeader());
			for (int i = 0; i < duration; i++)
			{
				writer.BeginBlock();
				for (int j = 0; j < streams.Count; j++)
				{
					streams[j].WriteChunk(writer, j);
				}
				writer.EndBlock();
			}
			writer.WriteIndex(CreateIndex());
		}
	}

	private ProfileRecord CreateHeader()
	{
		ProfileRecord header = new ProfileRecord();
		header.SetKind(FrameKind.Video);
		header.SetWeight(frameTime);
		foreach (Stream2 videoStream in streams)
		{
			header.Keyframes.Add(videoStream.ToHeaderEntry());
		}
		return header;
	}

	private RecordBlock CreateIndex()
	{
		RecordBlock index = new RecordBlock();
		foreach (Stream2 videoStream in streams)
		{
			index.entries.Add(videoStream.ToIndexEntry());
		}
		return index;
	}

	private sealed class Stream2
	{
		public readonly ellaZa.Format.TrackKind Kind;

		public readonly Frame[] Frames;

		public Stream2(ellaZa.Format.TrackKind kind, int count, Func<int, Frame> factory)
		{
			Kind = kind;
			// ToArray runs the factory once per index, from 0 to count-1, at construction time.
			// The frames are then reused for every block.
			Frames = Enumerable.Range(0, count).Select(i => factory(i)).ToArray();
		}

		public void WriteChunk(CheckpointWriter writer, int streamIndex)
		{
			// The entry is tagged with the stream's list position, and its frames are written in
			// index order.
			writer.BeginEntry(streamIndex);
			for (int i = 0; i < Frames.Length; i++)
			{
				Frames[i].WriteTo(writer, i);
			}
			writer.EndEntry();
		}

		public RecordSet ToHeaderEntry()
		{
			RecordSet recordSet = new RecordSet();
			recordSet.SetKind(Kind);
			foreach (Frame frame in Frames)
			{
				recordSet.entries.Add(frame.CreateHeader());
			}
			return recordSet;
		}

		public IndexEntry ToIndexEntry()
		{
			IndexEntry entry = new IndexEntry();
			foreach (Frame frame in Frames)
			{
				entry.blobs.Add(frame.CreateIndexEntry());
			}
			return entry;
		}
	}

	private sealed class Frame
	{
		public ISessionSource Encoder;

		public byte[] Data;

		/// <summary>
		/// Number of valid bytes in Data; it may be smaller than Data.Length, and only this many
		/// bytes are written.
		/// </summary>
		public int DataLength;

		public void WriteTo(CheckpointWriter writer, int index)
		{
			writer.WriteEntryData(index, Data, 0, DataLength);
		}

		public VersionedRecord CreateHeader()
		{
			return Encoder.GetStreamInfo();
		}

		public ByteBlob CreateIndexEntry()
		{
			return Encoder.GetFooter();
		}
	}
}
