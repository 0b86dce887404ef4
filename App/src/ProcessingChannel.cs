using System;
using System.Threading;

sealed class ProcessingChannel : ISessionHost, ISessionSource
{
    private readonly DepthConfig _config;
    private readonly IImageSource _source;
    private readonly JpegImageWriter _writer;

    public ProcessingChannel(IVideoConfig videoConfig, int level, IImageSource source, IBitmapCodec codec, IMetadataSource metadata = null)
    {
        DepthConfig config = new DepthConfig();
        config.SetLevel(level);
        config.SetOffsetX(videoConfig.GetWidth());
        config.SetOffsetY(videoConfig.GetHeight());
        config.SetMinDepth(videoConfig.GetFocalLength());
        config.SetMaxDepth(videoConfig.GetDistortion());
        config.Background = videoConfig.Background;
        _config = config;

        _source = source;
        _writer = new JpegImageWriter(_config, source.GetFormat(), codec, metadata);
    }

    public ItemStatistics GetSession()
    {
        return _writer.GetSession();
    }

    public ellaZa.Format.TrackKind GetHeader()
    {
        return _writer.GetHeader();
    }

    public VersionedRecord GetStreamInfo()
    {
        BytePairKey background = _config.Background;
        try
        {
            _config.Background = new BytePairKey(CopyBuffer(_config.Background.primaryKey), CopyBuffer(_config.Background.secondaryKey));
            return _writer.GetStreamInfo();
        }
        finally
        {
            _config.Background = background;
        }
    }

    public ByteBlob GetFooter()
    {
        return _writer.GetFooter();
    }

    public int Decode(byte[] data, int length, byte[] output)
    {
        lock (_source)
        {
            _source.SetBuffer(new LockedBuffer(data));
            int result = 0;
            _source.GetInfo().Subscribe(chunk => result = _writer.Decode(chunk, chunk.Length, output));
            return result;
        }
    }

    public bool IsValid()
    {
        return false;
    }

    private byte[] CopyBuffer(byte[] data)
    {
        if (data != null && data.Length != 0)
        {
            byte[] copy = null;
            _source.SetBuffer(new LockedBuffer(data));
            _source.GetInfo().Subscribe(chunk =>
            {
                copy = new byte[chunk.Length];
                Buffer.BlockCopy(chunk, 0, copy, 0, chunk.Length);
            });
            return copy;
        }
        return null;
    }

    private sealed class LockedBuffer : IFrameBuffer
    {
        private readonly byte[] _data;
        private readonly object _sync = new object();

        public LockedBuffer(byte[] data)
        {
            _data = data;
        }

        public byte[] GetData()
        {
            Monitor.Enter(_sync);
            return _data;
        }

        public void Reset()
        {
            Monitor.Exit(_sync);
        }

        public void Subscribe(Action<byte[]> action)
        {
            lock (_sync)
            {
                action(_data);
            }
        }
    }
}
