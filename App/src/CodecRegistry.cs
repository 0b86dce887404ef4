/*
 * Turns a codec id into a new Codec instance. The constructor builds a fixed table from
 * CodecTypeId to factory methods, and that table is never changed afterwards. Create reads the id
 * from the reader's version, looks up the factory and calls it with the same reader and payload.
 * Several ids share one factory, so their variants end up in the same decoder class.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using cytaRia.Imaging;

using ellaZa.Codecs;

internal sealed class CodecRegistry
{
    public CodecRegistry(IFormatConverter formatConverter = null)
    {
        Dictionary<CodecTypeId, CodecFactory> dictionary = new Dictionary<CodecTypeId, CodecFactory>
        {
            { CodecTypeId.DepthLzf, this.CreateFrameDecoder },
            { CodecTypeId.DepthSubtractedBackgroundLzf, this.CreateFrameDecoder },
            { CodecTypeId.DepthLz4, this.CreateFrameDecoder },
            { CodecTypeId.DepthSubtractedBackgroundLz4, this.CreateFrameDecoder },
            { CodecTypeId.BitmapUncompressed, this.CreateFrameDecoderPipeline },
            { CodecTypeId.BitmapSubtractedBackgroundLzf, this.CreateFrameDecoderPipeline },
            { CodecTypeId.BitmapSubtractedBackgroundLz4, this.CreateFrameDecoderPipeline },
            { CodecTypeId.BayerUncompressed, this.CreateBayerFrameDecoder },
            { CodecTypeId.BayerSubtractedBackgroundLzf, this.CreateBayerFrameDecoder },
            { CodecTypeId.BayerSubtractedBackgroundLz4, this.CreateBayerFrameDecoder },
            { CodecTypeId.YuvUncompressed, this.CreateVideoCodecPipeline },
            { CodecTypeId.YuvSubtractedBackgroundLzf, this.CreateVideoCodecPipeline },
            { CodecTypeId.YuvSubtractedBackgroundLz4, this.CreateVideoCodecPipeline },
            { CodecTypeId.Skeleton, this.CreateArchiveEntry },
            { CodecTypeId.GyroQuaternionUpsideDown, this.CreateBufferReader },
            { CodecTypeId.GyroQuaternion, this.CreateBufferReader },
            { CodecTypeId.SoundUncompressed, this.CreateAudioDecoder },
        };

        // Bayer JPEG and JPEG are registered only when a converter is given, because both decoders take a
        // converter from it; without one, IsSupported returns false for them and Create throws
        // NotSupportedException.
        if (formatConverter != null)
        {
            // Kept so that the JPEG factories, which run later inside Create, can request
            // converters from it.
            this.formatConverter = formatConverter;

            // Bayer JPEG streams are decoded through a Gray8 converter, while JPEG goes through
            // CreateImageDecoder with Bgr24.
            dictionary.Add(CodecTypeId.BayerJpeg, (reader, payload) => new BayerTileReader(reader, payload, this.formatConverter.GetConverter(BitmapFormat.Gray8)));
            dictionary.Add(CodecTypeId.Jpeg, this.CreateImageDecoder);
        }

        this.codecsQueries = dictionary;
    }

    public bool IsSupported(short codecId)
    {
        // The short is cast straight to the enum, so any value without a registered entry returns
        // false rather than throwing.
        return this.codecsQueries.Keys.Contains((CodecTypeId)codecId);
    }

    public Codec Create(IShortReader reader, IPayloadSource payload)
    {
        // The reader's version value acts as the codec id here, the same value IsSupported
        // receives as a short.
        if (!this.codecsQueries.TryGetValue((CodecTypeId)reader.GetVersion(), out CodecFactory factory))
        {
            // The failing id is put into the localized message so the unsupported value can be
            // seen.
            throw new NotSupportedException(string.Format(LocalizedStrings.GetText07(), reader.GetVersion()));
        }

        // Every call runs the factory again and returns a fresh codec; no instance is cached.
        return factory(reader, payload);
    }

    private Codec CreateFrameDecoder(IShortReader reader, IPayloadSource payload)
    {
        return new FrameDecoder(reader, payload);
    }

    private Codec CreateFrameDecoderPipeline(IShortReader reader, IPayloadSource payload)
    {
        return new FrameDecoderPipeline(reader, payload);
    }

    private Codec CreateBayerFrameDecoder(IShortReader reader, IPayloadSource payload)
    {
        return new BayerFrameDecoder(reader, payload);
    }

    private Codec CreateImageDecoder(IShortReader reader, IPayloadSource payload)
    {
        return new ImageDecoder(reader, payload, this.formatConverter.GetConverter(BitmapFormat.Bgr24));
    }

    private Codec CreateVideoCodecPipeline(IShortReader reader, IPayloadSource payload)
    {
        return new VideoCodecPipeline(reader, payload);
    }

    private Codec CreateArchiveEntry(IShortReader reader, IPayloadSource payload)
    {
        return new ArchiveEntry(reader, payload);
    }

    private Codec CreateBufferReader(IShortReader reader, IPayloadSource payload)
    {
        return new BufferReader(reader, payload);
    }

    private Codec CreateAudioDecoder(IShortReader reader, IPayloadSource payload)
    {
        return new AudioDecoder(reader, payload);
    }

    /// <summary>
    /// Filled once in the constructor and read only through IsSupported and Create.
    /// </summary>
    private readonly IReadOnlyDictionary<CodecTypeId, CodecFactory> codecsQueries;

    /// <summary>
    /// Stays null when no converter was given; only the two JPEG factories read it, and they are
    /// registered only when it is non-null.
    /// </summary>
    private readonly IFormatConverter formatConverter;

    /// <summary>
    /// Shared signature that lets one dictionary hold both method groups and the Bayer JPEG lambda.
    /// </summary>
    private delegate Codec CodecFactory(IShortReader reader, IPayloadSource payload);
}
