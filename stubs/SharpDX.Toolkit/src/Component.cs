// Stand-in for the SharpDX Toolkit renderer: the disposable component base that the toolkit puts in the SharpDX namespace.
using System;
using System.Collections.Generic;

namespace SharpDX
{
    /// <summary>
    /// A named disposable object that disposes the objects registered with <see cref="ToDispose{T}"/> along with itself.
    /// </summary>
    public abstract class Component : IDisposable
    {
        private readonly List<object> disposables = new List<object>();

        protected Component()
        {
        }

        protected Component(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public object Tag { get; set; }

        public bool IsDisposed { get; private set; }

        public event EventHandler<EventArgs> Disposing;

        protected internal T ToDispose<T>(T toDisposeArg)
        {
            if (!ReferenceEquals(toDisposeArg, null) && (toDisposeArg is IDisposable || toDisposeArg is IntPtr))
            {
                disposables.Add(toDisposeArg);
            }

            return toDisposeArg;
        }

        protected internal void RemoveAndDispose<T>(ref T objectToDispose)
        {
            if (!ReferenceEquals(objectToDispose, null))
            {
                disposables.Remove(objectToDispose);
                (objectToDispose as IDisposable)?.Dispose();
                objectToDispose = default(T);
            }
        }

        public void Dispose()
        {
            if (!IsDisposed)
            {
                Disposing?.Invoke(this, EventArgs.Empty);
                Dispose(true);
                IsDisposed = true;
            }
        }

        protected virtual void Dispose(bool disposeManagedResources)
        {
            if (disposeManagedResources)
            {
                for (var i = disposables.Count - 1; i >= 0; i--)
                {
                    (disposables[i] as IDisposable)?.Dispose();
                }

                disposables.Clear();
            }
        }
    }
}
