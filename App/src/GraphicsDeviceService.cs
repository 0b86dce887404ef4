/*
 * Owns a single Direct3D device created on the given adapter and exposes it through
 * IGraphicsDeviceService. It raises the service's lifecycle events when the device is created,
 * disposed, changed or lost.
 */
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.Toolkit.Graphics;
using System;

public sealed class GraphicsDeviceService : IGraphicsDeviceService
{
    public GraphicsDeviceService(GraphicsAdapter adapter)
    {
        m_graphicsAdapter = adapter;
        // Passes no creation flags and an empty feature-level list.
        m_device = GraphicsExtensions.CreateGraphicsDevice(adapter, DeviceCreationFlags.None, Array.Empty<FeatureLevel>());

        DeviceCreated?.Invoke(this, EventArgs.Empty);
    }

    public void DisposeDevice()
    {
        // The null check makes repeated calls no-ops. After disposal, GraphicsDevice returns null.
        if(m_device != null)
        {
            // Raised before Dispose so handlers can release dependent resources while the device
            // is still valid.
            DeviceDisposing?.Invoke(this, EventArgs.Empty);
            m_device.Dispose();
            m_device = null;
        }
    }

    public void RaiseDeviceChange()
    {
        // Raises Begin and End back to back, with no work between them.
        DeviceChangeBegin?.Invoke(this, EventArgs.Empty);
        DeviceChangeEnd?.Invoke(this, EventArgs.Empty);
    }

    public void RaiseDeviceLost()
    {
        DeviceLost?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler<EventArgs> DeviceChangeBegin;

    public event EventHandler<EventArgs> DeviceChangeEnd;

    public event EventHandler<EventArgs> DeviceCreated;

    public event EventHandler<EventArgs> DeviceDisposing;

    public event EventHandler<EventArgs> DeviceLost;

    public GraphicsDevice GraphicsDevice
    {
        get { return m_device; }
    }

    private GraphicsDevice m_device;
    private GraphicsAdapter m_graphicsAdapter;
}
