// Stand-in for SharpDX.Direct3D9 (not served by the registry): the enumerations the App names.
using System;

namespace SharpDX.Direct3D9
{
    public enum Format
    {
        Unknown = 0,
        A8R8G8B8 = 21,
        X8R8G8B8 = 22,
    }

    public enum DeviceType
    {
        Hardware = 1,
        Reference = 2,
        Software = 3,
    }

    [Flags]
    public enum CreateFlags
    {
        None = 0,
        FpuPreserve = 0x2,
        Multithreaded = 0x4,
        HardwareVertexProcessing = 0x40,
    }

    public enum SwapEffect
    {
        Discard = 1,
        Flip = 2,
        Copy = 3,
    }

    public enum PresentInterval
    {
        Default = 0,
        One = 1,
        Immediate = unchecked((int)0x80000000),
    }

    [Flags]
    public enum Usage
    {
        None = 0,
        RenderTarget = 0x1,
    }

    public enum Pool
    {
        Default = 0,
        Managed = 1,
        SystemMemory = 2,
    }
}
