using System;

sealed class PayloadEventArgs : EventArgs
{
    public readonly IDataProbe Payload;

    public PayloadEventArgs(IDataProbe payload)
    {
        this.Payload = payload;
    }
}
