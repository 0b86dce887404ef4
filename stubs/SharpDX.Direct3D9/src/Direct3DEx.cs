// Stand-in for SharpDX.Direct3D9 (not served by the registry): a Direct3D 9 that has no device.
using System;

namespace SharpDX.Direct3D9
{
    public class Direct3DEx : ComObject
    {
        public Direct3DEx()
        {
        }

        /// <summary>No adapters are seen by the stand-in.</summary>
        public int AdapterCount
        {
            get { return 0; }
        }

        public long GetAdapterLuid(int adapter)
        {
            throw new ArgumentOutOfRangeException(nameof(adapter));
        }
    }

    public class PresentParameters
    {
        public bool Windowed { get; set; }
        public SwapEffect SwapEffect { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
        public PresentInterval PresentationInterval { get; set; }
    }

    public class DeviceEx : ComObject
    {
        public DeviceEx(Direct3DEx direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
        {
        }
    }

    public class Texture : ComObject
    {
        private readonly Surface level;

        /// <summary>Opens no shared resource: the texture holds one empty surface level.</summary>
        public Texture(DeviceEx device, int width, int height, int levelCount, Usage usage, Format format, Pool pool, ref IntPtr sharedHandle)
        {
            level = new Surface();
        }

        public Surface GetSurfaceLevel(int levelIndex)
        {
            if (levelIndex != 0)
                throw new ArgumentOutOfRangeException(nameof(levelIndex));
            return level;
        }
    }

    public class Surface : ComObject
    {
    }
}
