/*
 * Single callback taking a SharpDX Matrix, which is a struct passed by value.
 */
using SharpDX;

public interface IMatrixReceiver
{
    void ReceiveMatrix(Matrix matrix);
}
