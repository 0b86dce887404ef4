using SharpDX.Toolkit.Graphics;

/// <summary>
/// A toolkit buffer over a native Direct3D 11 buffer that already exists, such as one opened from
/// another device's shared handle.
/// </summary>
internal sealed class DeviceBuffer : Buffer
{
    public DeviceBuffer(GraphicsDevice device, SharpDX.Direct3D11.Buffer nativeBuffer)
        : base(device, nativeBuffer.Description, BufferFlags.None, SharpDX.DXGI.Format.Unknown)
    {
    }
}
