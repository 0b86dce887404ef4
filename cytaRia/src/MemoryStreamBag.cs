namespace cytaRia {
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Static utility class managing a pool of reusable binary writers operating on in-memory streams.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "We need to name it according to how we use it, not according its implementation.")]
    public static class MemoryStreamBag {
        /// <summary>
        /// The default memory stream capacity.
        /// </summary>
        private const int DEFAULT_MEMORY_STREAM_CAPACITY = 131072;

        /// <summary>
        /// Default <see cref="Encoding"/> used by the binary writers returned by <see cref="AquireWriter"/>.
        /// </summary>
        public static readonly Encoding DefaultEncoding = new UTF8Encoding();

        /// <summary>
        /// The bag of binary writers currently avaliable in the way the bag class treats stored objects.
        /// </summary>
        private static readonly ConcurrentBag<WeakReference<BinaryWriter>> writersBag = new ConcurrentBag<WeakReference<BinaryWriter>>();

        /// <summary>
        /// Gets a reusable binary writer produced by this class.
        /// </summary>
        /// <returns>Reusable binary writer.</returns>
        public static BinaryWriter AquireWriter() {
            WeakReference<BinaryWriter> bagElement;
            // The bag holds weak references, so a pooled writer the garbage collector has already
            // reclaimed is skipped and the next one is tried.
            while (writersBag.TryTake(out bagElement)) {
                BinaryWriter result;
                if (bagElement == null || !bagElement.TryGetTarget(out result))
                    continue;

                // Resetting position and length makes a reused writer look empty; the stream's
                // capacity is kept, so its buffer is reused.
                result.BaseStream.Position = 0;
                ((MemoryStream) result.BaseStream).SetLength(0);
                
                return result;
            }

            // A new writer starts at 128 KB of capacity and uses UTF-8 with no byte-order mark for
            // strings.
            return new BinaryWriter(new MemoryStream(DEFAULT_MEMORY_STREAM_CAPACITY), DefaultEncoding);
        }

        /// <summary>
        /// Releases the given binary writer, which was originally obtained by this class from <see cref="AquireWriter"/> method.
        /// </summary>
        /// <param name="writer">Binary writer to be released.</param>
        /// <returns>Byte contents of the underlying stream.</returns>
        public static byte[] Release(BinaryWriter writer) {
            // Flush comes first so that buffered data reaches the stream before ToArray copies its
            // contents.
            writer.Flush();
            var result = ((MemoryStream) writer.BaseStream).ToArray();
            // The caller must stop using the writer after this call, because the next AquireWriter
            // may hand it out and clear it.
            writersBag.Add(new WeakReference<BinaryWriter>(writer));
            return result;
        }

        /// <summary>
        /// Releases the given binary writer, which was originally obtained by this class from <see cref="AquireWriter"/> method, without returning its underlying stream contents.
        /// </summary>
        /// <param name="writer">Binary writer to be released.</param>
        public static void ReleaseNoReturn(BinaryWriter writer) {
            writer.Flush();
            writersBag.Add(new WeakReference<BinaryWriter>(writer));
        }
    }
}
