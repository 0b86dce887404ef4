using System;
using System.Collections.Generic;
using System.Linq;
using cytaRia.Imaging;
using ellaZa.Codecs;




/// <summary>
/// Maps each supported codec type to the method that builds its record source, so a new codec needs
/// an entry in codecs2ctors as well as support in the registry.
/// </summary>
public sealed class ModelLoader
{
	private readonly Dictionary<CodecTypeId, EntryCreator> codecs2ctors;
	private readonly CodecRegistry codecRegistry;



	public ModelLoader(IFormatConverter formatConverter)
	{
		codecRegistry = new CodecRegistry(formatConverter);
		codecs2ctors = new Dictionary<CodecTypeId, EntryCreator>
		{
			{ (CodecTypeId)299, new EntryCreator(openDpthLayer) },
			{ (CodecTypeId)298, new EntryCreator(openDpthLayer) },
			{ (CodecTypeId)294, new EntryCreator(openDpthLayer) },
			{ (CodecTypeId)293, new EntryCreator(openDpthLayer) },
			{ (CodecTypeId)155, new EntryCreator(openColorLayer) },
			{ (CodecTypeId)154, new EntryCreator(openColorLayer) },
			{ (CodecTypeId)153, new EntryCreator(openColorLayer) },
			{ (CodecTypeId)177, new EntryCreator(openPackedBayerLayer) },
			{ (CodecTypeId)176, new EntryCreator(openPackedBayerLayer) },
			{ (CodecTypeId)173, new EntryCreator(openPackedBayerLayer) },
			{ (CodecTypeId)171, new EntryCreator(openBayerLayer) },
			{ (CodecTypeId)166, new EntryCreator(openIndexedLayer) },
			{ (CodecTypeId)88, new EntryCreator(openYuvColorLayer) },
			{ (CodecTypeId)187, new EntryCreator(openYuvColorLayer) },
			{ (CodecTypeId)183, new EntryCreator(openYuvColorLayer) },
			{ (CodecTypeId)501, new EntryCreator(openStreamLayer) },
			{ (CodecTypeId)502, new EntryCreator(openStreamLayer) },
			{ (CodecTypeId)401, new EntryCreator((channelId, codecId, codecInfo, content, lastParams) =>
				{
					// The registry returns a general object, so each creator casts it; a codec
					// registered with the wrong creator fails here with InvalidCastException.
					ArchiveEntry entry = (ArchiveEntry)codecRegistry.Create(codecInfo, content);
					string layerCaption = string.Format(LocalizedStrings.GetText09(), codecInfo.GetName());
					return new KinectSkeletonSource(channelId, codecId, codecInfo.GetName(), codecInfo.GetDescription(), codecInfo.GetEntries(), layerCaption, entry);
				}) }
		};
	}



	/// <summary>
	/// True only when the registry can decode the codec and this class has a creator for it; either
	/// check alone is not enough.
	/// </summary>
	public bool IsSupported(short codecId)
	{
		if (!codecRegistry.IsSupported(codecId))
		{
			return false;
		}

		return codecs2ctors.Keys.Contains((CodecTypeId)codecId);
	}



	/// <summary>
	/// The lookup key is codecInfo.GetVersion(); the codecId argument is only passed through to the
	/// creator.
	/// </summary>
	public IRecordSource Create(int channelId, int codecId, IShortReader codecInfo, IPayloadSource content, bool lastParams)
	{
		if (!codecs2ctors.TryGetValue((CodecTypeId)codecInfo.GetVersion(), out var ctor))
		{
			// Codecs missing from the map are rejected before any decoder is created.
			throw new NotSupportedException(string.Format(LocalizedStrings.GetText07(), codecInfo.GetVersion()));
		}

		return ctor(channelId, codecId, codecInfo, content, lastParams);
	}



	/// <summary>
	/// Both factories are deferred: ChooseLayer calls at most one of them, and only when the video
	/// has a non-empty background.
	/// </summary>
	protected FrameSource createFrameSource(int channelId, int codecId, IShortReader codecInfo, string layerCaption, IVideoSource video, Func<BytePairKey, IBackgroundUpdater> updaterFactory, Func<BytePairKey, IHasBackground> backgroundFactory, IImageSource converter, bool lastParams)
	{
		IPacketWriter writer = ChooseLayer(video.Background, video.IsReady(), updaterFactory, backgroundFactory);
		return new FrameSource(channelId, codecId, codecInfo.GetName(), codecInfo.GetDescription(), codecInfo.GetEntries(), layerCaption, video, writer, converter, lastParams);
	}



	private IRecordSource openDpthLayer(int channelId, int codecId, IShortReader codecInfo, IPayloadSource content, bool lastParams)
	{
		IVideoSource video = (IVideoSource)codecRegistry.Create(codecInfo, content);
		// Depth frames are shown through a heatmap built from the frame header, not a pixel-format
		// converter.
		HeatmapPalette palette = new HeatmapPalette(video.GetFrameHeader());
		string layerCaption = string.Format(LocalizedStrings.GetText04(), codecInfo.GetName());
		return createFrameSource(channelId, codecId, codecInfo, layerCaption, video, key => new DefaultBackgroundUpdater(key), key => new DepthSensorSource(key, codecInfo.GetName()), palette, lastParams);
	}



	private IRecordSource openColorLayer(int channelId, int codecId, IShortReader codecInfo, IPayloadSource content, bool lastParams)
	{
		IVideoSource video = (IVideoSource)codecRegistry.Create(codecInfo, content);
		ImageFormatConverter converter = new ImageFormatConverter(video.GetFrameHeader(), video.GetFormat(), (BitmapFormat)34);
		string layerCaption = string.Format(LocalizedStrings.GetText03(), video.GetFormat());
		return createFrameSource(channelId, codecId, codecInfo, layerCaption, video, key => new BackgroundImage(key, video.GetFormat()), key => new ImageConverter(key, video.GetFormat(), video.GetWidth(), video.GetHeight()), converter, lastParams);
	}



	private IRecordSource openIndexedLayer(int channelId, int codecId, IShortReader codecInfo, IPayloadSource content, bool lastParams)
	{
		IVideoSource video = (IVideoSource)codecRegistry.Create(codecInfo, content);
		ImageFormatConverter converter = new ImageFormatConverter(video.GetFrameHeader(), video.GetFormat(), (BitmapFormat)34);
		// The frame header must implement IIndexedSource, or this cast throws.
		string layerCaption = string.Format(LocalizedStrings.GetText08(), ((IIndexedSource)video.GetFrameHeader()).GetIndex());
		return createFrameSource(channelId, codecId, codecInfo, layerCaption, video, key => new BackgroundImage(key, video.GetFormat()), key => new ImageConverter(key, video.GetFormat(), video.GetWidth(), video.GetHeight()), converter, lastParams);
	}



	private IRecordSource openBayerLayer(int channelId, int codecId, IShortReader codecInfo, IPayloadSource content, bool lastParams)
	{
		IVideoSource video = (IVideoSource)codecRegistry.Create(codecInfo, content);
		// Bayer frame headers must expose the filter pattern and black level, which both the
		// demosaic converter and the caption use.
		IColorFilterSource filter = (IColorFilterSource)video.GetFrameHeader();
		BayerPattern pattern = filter.GetBayerPattern();
		BayerDemosaicConverter converter = new BayerDemosaicConverter(video.GetFrameHeader(), pattern);
		string layerCaption = string.Format(LocalizedStrings.GetText02(), filter.GetBlackLevel(), pattern);
		return createFrameSource(channelId, codecId, codecInfo, layerCaption, video, key => new BackgroundLayer(key, video.GetWidth(), video.GetHeight(), pattern), key => new BackgroundBinding(key, video.GetWidth(), video.GetHeight(), pattern), converter, lastParams);
	}



	private IRecordSource openPackedBayerLayer(int channelId, int codecId, IShortReader codecInfo, IPayloadSource content, bool lastParams)
	{
		IVideoSource video = (IVideoSource)codecRegistry.Create(codecInfo, content);
		// The pattern for packed Bayer comes from the IBoneSource header rather than
		// IColorFilterSource.
		IBoneSource boneSource = (IBoneSource)video.GetFrameHeader();
		BayerPattern pattern = boneSource.GetBones();
		BayerDemosaicConverter converter = new BayerDemosaicConverter(boneSource);
		string layerCaption = string.Format(LocalizedStrings.GetText01(), pattern);
		return createFrameSource(channelId, codecId, codecInfo, layerCaption, video, key => new BackgroundLayer(key, video.GetWidth(), video.GetHeight(), pattern), key => new BackgroundBinding(key, video.GetWidth(), video.GetHeight(), pattern), converter, lastParams);
	}



	private IRecordSource openYuvColorLayer(int channelId, int codecId, IShortReader codecInfo, IPayloadSource content, bool lastParams)
	{
		IVideoSource video = (IVideoSource)codecRegistry.Create(codecInfo, content);
		IColorFormatSource colorSource = (IColorFormatSource)video.GetFrameHeader();
		PixelFormat3 pixelFormat = colorSource.GetColorFormat();
		YuvToBgrConverter converter = new YuvToBgrConverter(colorSource, pixelFormat);
		string layerCaption = string.Format(LocalizedStrings.GetText11(), pixelFormat);
		return createFrameSource(channelId, codecId, codecInfo, layerCaption, video, key => new ColorKeyBlitter(key, video.GetWidth(), video.GetHeight(), pixelFormat), key => new ForegroundMaskFilter(key, video.GetWidth(), video.GetHeight(), pixelFormat), converter, lastParams);
	}



	/// <summary>
	/// Order matters. An empty background is checked first, so no factory runs and writes go to the
	/// no-op layer. Otherwise a ready video gets the updater and a video that is not ready gets the
	/// background factory.
	/// </summary>
	protected IPacketWriter ChooseLayer(BytePairKey background, bool isReady, Func<BytePairKey, IBackgroundUpdater> updaterFactory, Func<BytePairKey, IHasBackground> backgroundFactory)
	{
		if (background.IsEmpty())
		{
			return EmptyLayer.Instance;
		}

		if (isReady)
		{
			return new RawDataSink(updaterFactory(background));
		}

		return new ByteSink(backgroundFactory(background));
	}



	/// <summary>
	/// Raw data streams get no preview layer or converter, only a fixed localized caption.
	/// </summary>
	private IRecordSource openStreamLayer(int channelId, int codecId, IShortReader codecInfo, IPayloadSource content, bool lastParams)
	{
		BufferReader reader = (BufferReader)codecRegistry.Create(codecInfo, content);
		return new StreamDescriptor(channelId, codecId, codecInfo.GetName(), codecInfo.GetDescription(), codecInfo.GetEntries(), LocalizedStrings.GetText05(), reader);
	}



	/// <summary>
	/// Shared stateless writer that discards every packet.
	/// </summary>
	private sealed class EmptyLayer : IPacketWriter
	{
		public static readonly EmptyLayer Instance = new EmptyLayer();

		public void Write(byte[] data, bool flag)
		{
		}
	}



	/// <summary>
	/// Same signature as Create, so a map entry can be invoked with its arguments unchanged.
	/// </summary>
	private delegate IRecordSource EntryCreator(int channelId, int codecId, IShortReader codecInfo, IPayloadSource content, bool lastParams);
}
