/*
 * Abstract base whose subclasses compute a double value and may report it to a stored callback.
 */
using System;
using System.Windows;

internal abstract class ObservableBase : DispatcherBase
{
    protected Action<double> onValueChanged;

    public abstract double ComputeValue();
    public void SetValueChanged(Action<double> callback)
    {
        this.onValueChanged = callback;
    }
}
