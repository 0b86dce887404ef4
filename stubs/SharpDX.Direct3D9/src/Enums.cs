// Stand-in for SharpDX.Direct3D9 (not served by the registry): the enumerations the App names.
using System;

namespace SharpDX.Direct3D9
{
    public enum Format
    {
        A8R8G8B8 = 21,
        X8R8G8B8 = 22,
    }

    public enum DeviceType
    {
        Hardware = 1,
    }

    [Flags]
    public enum CreateFlags
    {
        FpuPreserve = 0x2,
        Multithreaded = 0x4,
        HardwareVertexProcessing = 0x40,
    }

    public enum SwapEffect
    {
        Discard = 1,
    }

    public enum PresentInterval
    {
        Default = 0,
    }

    [Flags]
    public enum Usage
    {
        RenderTarget = 0x1,
    }

    public enum Pool
    {
        Default = 0,
    }
}
