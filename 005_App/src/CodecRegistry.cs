using System;
using System.Collections.Generic;
using System.Linq;

using cytaRia.Imaging;

using ellaZa.Codecs;

internal sealed class CodecRegistry
{
    public CodecRegistry(IFormatConverter formatConverter = null)
    {
        // Several stream types share one factory, so adding a type only needs a new entry pointing
        // at an existing creator.
        Dictionary<CodecTypeId, CodecFactory> dictionary = new Dictionary<CodecTypeId, CodecFactory>
        {
            { CodecTypeId.RealSenseL515_DEPTH, this.CreateFrameDecoder },
            { CodecTypeId.RealSenseIR565_DEPTH, this.CreateFrameDecoder },
            { CodecTypeId.RealSenseL535_DEPTH, this.CreateFrameDecoder },
            { CodecTypeId.RealSenseD435i_YUY2_DEPTH, this.CreateFrameDecoder },
            { CodecTypeId.Y8_ALIGNED, this.CreateFrameDecoderPipeline },
            { CodecTypeId.Y8_CAMERA, this.CreateFrameDecoderPipeline },
            { CodecTypeId.Y8_INFRARED, this.CreateFrameDecoderPipeline },
            { CodecTypeId.Y16_ALIGNED, this.CreateBayerFrameDecoder },
            { CodecTypeId.Y16_CAMERA, this.CreateBayerFrameDecoder },
            { CodecTypeId.Y16_INFRARED, this.CreateBayerFrameDecoder },
            { CodecTypeId.Z16, this.CreateVideoCodecPipeline },
            { CodecTypeId.Z16_ALIGNED, this.CreateVideoCodecPipeline },
            { CodecTypeId.K4A_MJPEG, this.CreateVideoCodecPipeline },
            { CodecTypeId.ARCHIVE, this.CreateArchiveEntry },
            { CodecTypeId.RAW, this.CreateBufferReader },
            { CodecTypeId.RAW_ALIGNED, this.CreateBufferReader },
            { CodecTypeId.AUDIO, this.CreateAudioDecoder },
        };

        // PNG and JPEG are registered only when a converter is given, because both decoders take a
        // converter from it; without one, IsSupported returns false for them and Create throws
        // NotSupportedException.
        if (formatConverter != null)
        {
            this.formatConverter = formatConverter;

            // PNG streams are decoded through a Gray8 converter, while JPEG goes through
            // CreateImageDecoder with Bgr24.
            dictionary.Add(CodecTypeId.PNG, (reader, payload) => new BayerTileReader(reader, payload, this.formatConverter.GetConverter(BitmapFormat.Gray8)));
            dictionary.Add(CodecTypeId.JPEG, this.CreateImageDecoder);
        }

        this.codecsQueries = dictionary;
    }

    public bool IsSupported(short codecId)
    {
        // The short id is cast straight to CodecTypeId, so any value without an entry, named or
        // not, is reported as unsupported.
        return this.codecsQueries.Keys.Contains((CodecTypeId)codecId);
    }

    public Codec Create(IShortReader reader, IPayloadSource payload)
    {
        // The id read from the reader picks the factory; an unknown id throws
        // NotSupportedException with that id in the message.
        if (!this.codecsQueries.TryGetValue((CodecTypeId)reader.__nc9dec3ca4fb2b444bffaeca0(), out CodecFactory factory))
        {
            throw new NotSupportedException(string.Format(LocalizedStrings.GetText07(), reader.__nc9dec3ca4fb2b444bffaeca0()));
        }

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
    /// The table is fixed after construction, so the set of supported types never changes for an
    /// instance.
    /// </summary>
    private readonly IReadOnlyDictionary<CodecTypeId, CodecFactory> codecsQueries;

    private readonly IFormatConverter formatConverter;

    private delegate Codec CodecFactory(IShortReader reader, IPayloadSource payload);
}
