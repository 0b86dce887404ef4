/*
 * Gives subclasses a once-only Dispose: DisposeManaged runs on the first call, and the flag is set
 * only after it returns.
 */
using System;

public abstract class DisposableBase : IDisposable
{
    private bool isDisposed;
    public bool IsDisposed()
    {
        return this.isDisposed;
    }
    private void SetDisposed(bool value)
    {
        this.isDisposed = value;
    }
    public void Dispose()
    {
        // If DisposeManaged throws, the flag stays false, so a later Dispose call runs it again.
        if (!this.IsDisposed())
        {
            this.DisposeManaged();
            this.SetDisposed(true);
        }
    }
    protected virtual void DisposeManaged()
    {
    }
    public abstract void ApplyValues(double[] values);
}
