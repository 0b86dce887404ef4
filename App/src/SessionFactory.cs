/*
 * Maps each frame sequence to a new SoundPlayer that shares one ModelLoader and one
 * ConfigProvider, both created lazily and thread-safely on first use.
 */
using System;
using System.Windows;

sealed class SessionFactory : IDataMapper
{
	static readonly Lazy<ModelLoader> modelLoader =
		new Lazy<ModelLoader>(() => new ModelLoader(new BitmapSourceFactory()), isThreadSafe: true);

	static readonly Lazy<ConfigProvider> configProvider = new Lazy<ConfigProvider>(isThreadSafe: true);

	public SoundPlayer Map(IFrameSequence sequence)
	{
		return new SoundPlayer(sequence, modelLoader.Value, configProvider.Value, true);
	}
}
