/*
 * Shows a DXGI texture in a WPF D3DImage by opening it through its shared handle on a Direct3D 9Ex
 * device. The constructor creates that device on the adapter that matches the given LUID and
 * listens for front buffer changes. SetTexture opens the shared texture, makes its top surface the
 * image's back buffer and marks the whole area dirty, while Refresh only marks the same area dirty
 * again. The back buffer is set again whenever the front buffer becomes available.
 */
using System;
using System.Collections.Generic;
using System.Text;

using SharpDX;
using SharpDX.Toolkit.Graphics;
using D3D9 = SharpDX.Direct3D9;
using DXGI = SharpDX.DXGI;

sealed class SharedSurfaceImage : SharpDX.Component
{
    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetDesktopWindow")]
    private static extern IntPtr GetDesktopWindow();

    /// <summary>
    /// Parallel to d3d9Formats: the entry at the same index is the matching Direct3D 9 format, so
    /// both lists must keep the same order.
    /// </summary>
    public static readonly IReadOnlyList<DXGI.Format> SupportedFormats;

    static SharedSurfaceImage()
    {
        SupportedFormats = (new[] { DXGI.Format.B8G8R8X8_UNorm, DXGI.Format.B8G8R8A8_UNorm });
        d3d9Formats = (new[] { D3D9.Format.X8R8G8B8, D3D9.Format.A8R8G8B8 });
    }

    private static readonly IReadOnlyList<D3D9.Format> d3d9Formats;
    private readonly D3D9.Direct3DEx direct3D;
    private readonly D3D9.DeviceEx device;
    private readonly System.Windows.Interop.D3DImage image;
    private D3D9.Texture sharedTexture;
    private IntPtr surfacePointer;
    private System.Windows.Int32Rect dirtyRect = System.Windows.Int32Rect.Empty;

    public SharedSurfaceImage(System.Windows.Interop.D3DImage image, GraphicsAdapter adapter, IntPtr windowHandle)
    {
        direct3D = ToDispose(new D3D9.Direct3DEx());
        device = ToDispose(CreateDevice(direct3D, adapter.Description.Luid, windowHandle));
        this.image = image;
        image.IsFrontBufferAvailableChanged += OnFrontBufferAvailableChanged;
    }

    /// <summary>
    /// Maps by list position, e.g. B8G8R8A8_UNorm at index 1 gives A8R8G8B8; any format not in the
    /// list throws.
    /// </summary>
    private static D3D9.Format ToD3D9Format(DXGI.Format format)
    {
        for (int i = 0; i < SupportedFormats.Count; i++)
            if (SupportedFormats[i] == format)
            {
                return d3d9Formats[i];
            }
        throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194608387));
    }

    private static D3D9.DeviceEx CreateDevice(D3D9.Direct3DEx direct3D, long adapterLuid, IntPtr windowHandle)
    {
        int adapter = 0;
        // The adapter is matched by LUID only in 64-bit processes; otherwise, or when no adapter
        // matches, adapter 0 is used.
        if (Environment.Is64BitProcess)
        {
            adapter = 0;
            for (; adapter < direct3D.AdapterCount; adapter++)
            {
                if (direct3D.GetAdapterLuid(adapter) == adapterLuid)
                {
                    break;
                }
            }
            if (adapter >= direct3D.AdapterCount)
            {
                adapter = 0;
            }
        }
        // Without a window handle, the desktop window serves as the device window.
        if (windowHandle == IntPtr.Zero)
        {
            windowHandle = GetDesktopWindow();
        }
        D3D9.PresentParameters parameters;
        // FpuPreserve keeps Direct3D from changing the calling thread's floating-point precision,
        // and Multithreaded allows the device to be used from more than one thread.
        parameters = new D3D9.PresentParameters() { Windowed = true, SwapEffect = D3D9.SwapEffect.Discard, DeviceWindowHandle = windowHandle, PresentationInterval = D3D9.PresentInterval.Default }; return new D3D9.DeviceEx(direct3D, adapter, D3D9.DeviceType.Hardware, IntPtr.Zero, D3D9.CreateFlags.HardwareVertexProcessing | D3D9.CreateFlags.Multithreaded | D3D9.CreateFlags.FpuPreserve, parameters);
    }

    /// <summary>
    /// The Direct3D object, the device and the current shared texture were registered with
    /// ToDispose, so base.Dispose releases them.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
            image.IsFrontBufferAvailableChanged -= OnFrontBufferAvailableChanged;
        base.Dispose(disposing);
    }

    public System.Windows.Interop.D3DImage Image { get { return image; } }
    public void Refresh() => UpdateImage(false);

    /// <summary>
    /// Lock and Unlock are paired in a finally block, so the image is not left locked if a call
    /// throws.
    /// </summary>
    private void UpdateImage(bool setBackBuffer)
    {
        image.Lock();
        try
        {
            if (setBackBuffer)
            {
                image.SetBackBuffer(System.Windows.Interop.D3DResourceType.IDirect3DSurface9, surfacePointer);
            }
            // Before the first SetTexture, the dirty rectangle is empty.
            image.AddDirtyRect(dirtyRect);
        }
        finally
        {
            image.Unlock();
        }
    }

    public void SetTexture(Texture2DBase source)
    {
        IntPtr sharedHandle;
        using (var surface = (DXGI.Surface)source)
        {
            using (DXGI.Resource resource = surface.QueryInterface<DXGI.Resource>())
            {
                sharedHandle = resource.SharedHandle;
            }
        }
        // The old pointer is cleared and the previous texture is disposed before the new one is
        // created.
        surfacePointer = IntPtr.Zero;
        RemoveAndDispose(ref sharedTexture);
        try
        {
            D3D9.Usage usage = D3D9.Usage.RenderTarget;
            D3D9.Format format = ToD3D9Format(source.Description.Format);
            // Passing the shared handle opens the existing DXGI texture instead of allocating a
            // new one, with one mip level, render-target usage and the default pool.
            D3D9.Texture texture = new D3D9.Texture(device, source.Description.Width, source.Description.Height, 1, usage,
                    format, D3D9.Pool.Default, ref sharedHandle);
            sharedTexture = ToDispose(texture);
            D3D9.Surface level = sharedTexture.GetSurfaceLevel(0);
            try
            {
                // Only the native pointer is kept; the level's wrapper is disposed right away,
                // while sharedTexture stays held in its field.
                surfacePointer = level.NativePointer;
            }
            finally
            {
                level.Dispose();
            }
            dirtyRect = new System.Windows.Int32Rect(0, 0, source.Description.Width, source.Description.Height);
        }
        finally
        {
            // Runs even when opening fails, in which case the back buffer is set with a zero
            // pointer.
            UpdateImage(true);
        }
    }

    /// <summary>
    /// When the front buffer becomes available again, the current surface is handed to the image
    /// anew.
    /// </summary>
    private void OnFrontBufferAvailableChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) { if (((System.Windows.Interop.D3DImage)sender).IsFrontBufferAvailable) { UpdateImage(true); } }
}
