/*
 * Keeps a cloned snapshot of a gyro sensor's header so that it can later be written back onto a
 * sensor and compared with other snapshots; equality and hashing depend only on that header.
 */
using System;
using SharpDX;
using evveTix.MotionCapture;
using evveTix.MotionCapture.Persistence;

internal sealed class GyroSensorState : IEquatable<GyroSensorState>
{
    private readonly GyroSensorHeader header;

    public GyroSensorState(GyroSensor a)
    {
        if (a != null)
        {
            // A null sensor leaves the header null, which makes TryApplyHeader return false and
            // the hash 0.
            this.header = (GyroSensorHeader)a.Header.Clone();
        }
    }

    public bool TryApplyHeader(GyroSensor a)
    {
        // Returns true only when a header was stored and differs from the sensor's header by the
        // header type's inequality operator.
        if (a != null && this.header != null && a.Header != this.header)
        {
            a.Header = (GyroSensorHeader)this.header.Clone();
            return true;
        }
        return false;
    }

    public bool Equals(GyroSensorState a)
    {
        return a != null && this.header == a.header;
    }

    public override bool Equals(object a)
    {
        return this.Equals(a as GyroSensorState);
    }

    public override int GetHashCode()
    {
        if (!(this.header != null))
        {
            return 0;
        }
        return this.header.GetHashCode();
    }

    public static bool operator ==(GyroSensorState a, GyroSensorState c)
    {
        // The object casts keep the null test from recursing into this operator.
        if ((object)a != null)
        {
            return a.Equals(c);
        }
        return (object)c == null;
    }

    public static bool operator !=(GyroSensorState a, GyroSensorState c)
    {
        return !(a == c);
    }
}
