/*
 * Exposes GPU buffers of quaternions and matrices, a data check, and indexed uint reads.
 */
using SharpDX;
using SharpDX.Toolkit.Graphics;

public interface IBufferProvider
{
    Buffer<Quaternion> GetRotationBuffer();
    Buffer<Matrix> GetMatrixBuffer();
    bool HasData();
    uint GetValueAt(int index);
}
