namespace ellaZa.Codecs.Sound
{
    public interface ISoundItemHeaderReadonly
    {
        /// <summary>From 1 to 2.</summary>
        int Channels { get; }

        /// <summary>Samples per second.</summary>
        int FrequencyHz { get; }

        /// <summary>Bytes per channel of a sample.</summary>
        int BytesPerChannel { get; }

        /// <summary>
        /// Example: 2 channels of 2 bytes at 44100 Hz gives 176400 bytes per second.
        /// </summary>
        int MaxItemSizeInBytes { get; }
    }
}
