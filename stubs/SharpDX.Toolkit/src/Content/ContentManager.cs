// Stand-in for the SharpDX Toolkit renderer: content loading that finds assets through its resolvers; effects are built
// from their bytes, other graphics content is an empty stand-in object (nothing is decoded).
using System;
using System.Collections.Generic;
using System.IO;
using SharpDX.Toolkit.Graphics;

namespace SharpDX.Toolkit.Content
{
    /// <summary>
    /// Finds the stream of an asset by name.
    /// </summary>
    public interface IContentResolver
    {
        bool Exists(string assetName);

        Stream Resolve(string assetName);
    }

    public class AssetNotFoundException : Exception
    {
        public AssetNotFoundException(string message) : base(message)
        {
        }
    }

    public class ContentManager : Component
    {
        private readonly Dictionary<string, object> loadedAssets = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
            Resolvers = new List<IContentResolver>();
        }

        public IServiceProvider ServiceProvider { get; }

        public List<IContentResolver> Resolvers { get; }

        /// <summary>
        /// Loads an asset once and returns the same object for later calls with the same name.
        /// </summary>
        public virtual T Load<T>(string assetName, object options = null)
        {
            lock (loadedAssets)
            {
                if (loadedAssets.TryGetValue(assetName, out var loaded))
                {
                    return (T)loaded;
                }

                var resolver = Resolvers.Find((r) => r.Exists(assetName));
                if (resolver == null)
                {
                    throw new AssetNotFoundException(assetName);
                }

                object asset;
                using (var stream = resolver.Resolve(assetName))
                {
                    asset = Read(typeof(T), stream);
                }

                loadedAssets.Add(assetName, asset);
                return (T)asset;
            }
        }

        public void Unload()
        {
            lock (loadedAssets)
            {
                foreach (var asset in loadedAssets.Values)
                {
                    (asset as IDisposable)?.Dispose();
                }

                loadedAssets.Clear();
            }
        }

        protected override void Dispose(bool disposeManagedResources)
        {
            if (disposeManagedResources)
            {
                Unload();
            }

            base.Dispose(disposeManagedResources);
        }

        private object Read(Type type, Stream stream)
        {
            var device = (ServiceProvider?.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService)?.GraphicsDevice;

            if (type == typeof(Effect))
            {
                return new Effect(device, EffectData.Load(stream));
            }

            if (type == typeof(Model))
            {
                return new Model(device);
            }

            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                return Texture2D.New(device, 1, 1, PixelFormat.R8G8B8A8.UNorm);
            }

            if (type == typeof(SpriteFont))
            {
                return new SpriteFont(device);
            }

            throw new NotSupportedException("No content reader for " + type.Name);
        }
    }
}
