/*
 * Hands out DispatcherThread instances round-robin from a fixed array sized to the given count, or
 * to Environment.ProcessorCount when the count is zero or negative. Each slot is created on its
 * first rent and then shared by every later renter of that slot. One lock guards the cursor and
 * the creation, and Dispose disposes every slot created so far.
 */
using zensaNix;
using System;
using System.Collections.Concurrent;

sealed class ResourcePool2 : IDisposable
{
    readonly DispatcherThread[] items;
    int next;

    readonly int poolSize;
    readonly object sync = new object();

    public ResourcePool2(int contextCount = -1)
    {
        this.poolSize = contextCount <= 0 ? Environment.ProcessorCount : contextCount;
        this.items = new DispatcherThread[this.poolSize];
    }

    public void Dispose()
    {
        lock (this.sync)
        {
            var items = this.items;
            for (int i = 0; i < items.Length; i++)
            {
                var thread = items[i];
                thread?.Dispose();
            }
        }
    }

    public DispatcherThread Rent()
    {
        lock (this.sync)
        {
            if (this.items[this.next] == null)
            {
                this.items[this.next] = new DispatcherThread();
            }
            var result = this.items[this.next];
            this.next++;
            if (this.next >= this.poolSize)
            {
                this.next = 0;
            }

            return result;
        }
    }
}
