// Stand-in for the SharpAvi library (not served by the registry): creates an encoder and runs every call to it on one thread.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace SharpAvi.Codecs
{
    public class SingleThreadedVideoEncoderWrapper : IVideoEncoder, IDisposable
    {
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private readonly Thread thread;
        private readonly IVideoEncoder encoder;

        public SingleThreadedVideoEncoderWrapper(Func<IVideoEncoder> encoderFactory)
        {
            if (encoderFactory == null) throw new ArgumentNullException(nameof(encoderFactory));
            thread = new Thread(() =>
            {
                foreach (var action in work.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true, Name = "Video encoder" };
            thread.Start();
            encoder = Invoke(encoderFactory);
            if (encoder == null)
            {
                Dispose();
                throw new InvalidOperationException("The encoder factory created no encoder.");
            }
        }

        public FourCC Codec => Invoke(() => encoder.Codec);

        public BitsPerPixel BitsPerPixel => Invoke(() => encoder.BitsPerPixel);

        public int MaxEncodedSize => Invoke(() => encoder.MaxEncodedSize);

        public int EncodeFrame(byte[] source, int srcOffset, byte[] destination, int destOffset, out bool isKeyFrame)
        {
            bool key = false;
            int size = Invoke(() => encoder.EncodeFrame(source, srcOffset, destination, destOffset, out key));
            isKeyFrame = key;
            return size;
        }

        public void Dispose()
        {
            if (work.IsAddingCompleted) return;
            if (encoder is IDisposable disposable)
                Invoke(() => { disposable.Dispose(); return 0; });
            work.CompleteAdding();
            thread.Join();
        }

        private T Invoke<T>(Func<T> func)
        {
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) throw error;
            return result;
        }
    }
}
