/*
 * Serves content from a zip archive stored beside the running assembly by adding an archive
 * resolver to the SharpDX Toolkit content manager. Model data is deserialized through the binary
 * formatter and cached by asset name. Effects are loaded by the base manager and then cloned. Any
 * other type goes straight to the base manager.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using cytaRia;
using evveTix.ModelData;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

public sealed class ZipContentManager : ContentManager
{
    /// <summary>
    /// Holds one entry per asset name. A failed lookup is also stored, as null, so later loads of
    /// that name throw again without searching the archive.
    /// </summary>
    private readonly ConcurrentDictionary<string, object> modelCache = new ConcurrentDictionary<string, object>();

    public ZipContentManager(IServiceProvider services) : base(services)
    {
        // The resolver opens the archive during construction, so a missing archive file makes this
        // constructor throw.
        Resolvers.Add(new ZipContentResolver());
    }

    public override T Load<T>(string assetName, object options = null)
    {
        if (typeof(T) == typeof(ActorModelData))
        {
            return (T)LoadModel(assetName);
        }
        else if (typeof(T) == typeof(Effect))
        {
            return (T)LoadEffect(assetName, options);
        }

        return base.Load<T>(assetName, options);
    }

    private object LoadModel(string name)
    {
        // ConcurrentDictionary may run this factory more than once when threads race on the same
        // name, but only one result is stored.
        object result = modelCache.GetOrAdd(name, assetName =>
        {
            foreach (var resolver in Resolvers)
            {
                if (!resolver.Exists(assetName))
                    continue;

                using (var stream = resolver.Resolve(name))
                {
                    object ret = null;
                    MotionCaptureSerializer.WithFormatter(bf =>
                    {
                        ret = bf.Deserialize(stream);
                    });

                    // A null result falls through to the next resolver.
                    if (ret != null)
                        return ret;
                }
            }
            return null;
        });
        if (result == null)
            throw new IOException("Failed to load model --> " + name);
        return result;
    }

    private object LoadEffect(string name, object options)
    {
        // Each caller gets its own clone rather than the effect instance the base manager holds.
        return base.Load<Effect>(name, options).Clone();
    }

    sealed class ZipContentResolver : IContentResolver
    {
        private readonly string baseDirectory;
        private readonly ZipArchive archive;
        public ZipContentResolver()
        {
            var uri = new UriBuilder(typeof(ZipContentResolver).Assembly.CodeBase);
            var path = Uri.UnescapeDataString(uri.Path);
            baseDirectory = Path.GetDirectoryName(path);
            var stream = new FileStream(Path.Combine(baseDirectory, "iPi.dat"), FileMode.Open, FileAccess.Read);
            archive = new ZipArchive(stream, ZipArchiveMode.Read);
            // With an empty base, entry paths are relative to the archive root.
            baseDirectory = string.Empty;
        }

        public bool Exists(string assetName)
        {
            return archive.GetEntry(GetEntryPath(assetName)) != null;
        }

        public Stream Resolve(string assetName)
        {
            var entry = archive.GetEntry(GetEntryPath(assetName));
            if (entry == null)
                throw new IOException("Failed to load resource --> " + assetName);

            // The entry is copied to memory, so the caller receives a seekable stream rewound to
            // position 0.
            using (var stream = entry.Open())
            {
                var memory = new MemoryStream();
                stream.CopyTo(memory);
                memory.Position = 0;
                return memory;
            }
        }

        private string GetEntryPath(string assetName)
        {
            // For example, "hero" becomes "hero.dat" under Models, while "hero.bin" is left
            // unchanged.
            if (assetName.IndexOf('.') < 0)
            {
                assetName += ".dat";
            }
            return Path.Combine(baseDirectory, "Models", assetName);
        }
    }
}
