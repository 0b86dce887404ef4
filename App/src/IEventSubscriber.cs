/*
 * Initialize and Shutdown lifecycle plus add and remove for a changed EventHandler.
 */
using System;

internal interface IEventSubscriber
{
    void Initialize();
    void Shutdown();
    void AddChangedHandler(EventHandler eh);
    void RemoveChangedHandler(EventHandler handler);
}
