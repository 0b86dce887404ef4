using System;

internal interface IChangeNotifier
{
    /// <summary>
    /// Removal goes by delegate equality. Pass Unsubscribe the same method and target that
    /// Subscribe got, or the handler stays attached.
    /// </summary>
    void SubscribeChanged(EventHandler<TargetEventArgs> handler);
    void UnsubscribeChanged(EventHandler<TargetEventArgs> handler);
}
