/*
 * Holds a message text and a WPF Visibility for binding, starting empty and collapsed; Hide
 * collapses it, sets a stop flag and raises change notifications, and SendMessage passes itself
 * and a source to an invoker obtained from ResourceLoader.
 */
using System;
using System.ComponentModel;
using System.Windows;
using cytaRia;

public sealed class MessageViewModel : INotifyPropertyChanged
{
    public MessageViewModel()
    {
        this.Message = String.Empty;
        this.Visibility = Visibility.Collapsed;
    }

    public Visibility Visibility { get; private set; }
    public string Message { get; private set; }
    private bool mbStopUpdating;

    public void Hide()
    {
        // The flag is set before the visibility change is announced.
        mbStopUpdating = true;
        Visibility = Visibility.Collapsed;
        OnPropertyChanged();
    }

    internal void SendMessage(ISource source)
    {
        ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "%(E[SYd(LE", new object[] { this, source });
    }

    public event PropertyChangedEventHandler PropertyChanged;

    void OnPropertyChanged()
    {
        // Two PropertyChanged events are raised per call, each with a property name taken from
        // ResourceStrings4.
        DelegateHelper.RaiseEvent(this, PropertyChanged, ResourceStrings4.GetString(-194522779));

        DelegateHelper.RaiseEvent(this, PropertyChanged, ResourceStrings4.GetString(-194560518));
    }
}
